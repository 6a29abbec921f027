/*
 * Runs the real program in memory against a SQLite file with a random name in the temp folder, one
 * per factory instance, hands out service scopes for tests to resolve services from, and deletes
 * that file when the factory is disposed.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Data.Tests;

/// <summary>The real program, on a SQLite file of its own for each test class.</summary>
public class AppFactory : WebApplicationFactory<Program>
{
    private readonly string databasePath = Path.Combine(Path.GetTempPath(), $"backend-test-{Guid.NewGuid():N}.db");

    /// <summary>
    /// Pooling is off so each closed connection lets go of the file, which the delete in Dispose
    /// depends on.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder)
        => builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={databasePath};Pooling=False");

    public IServiceScope Scope() => Services.CreateScope();

    protected override void Dispose(bool disposing)
    {
        // The host goes first, so no open connection holds the file when it is deleted.
        base.Dispose(disposing);
        File.Delete(databasePath);
    }
}

public static class ScopeExtensions
{
    public static T Get<T>(this IServiceScope scope) where T : notnull => scope.ServiceProvider.GetRequiredService<T>();
}
