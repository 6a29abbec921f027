using Data.Services.Contract;
using Data.Services.Implementation;

namespace Data.Tests;

public class EntityTests(AppFactory factory) : IClassFixture<AppFactory>
{
    [Fact]
    public void Start_ResolvesEntityServices()
    {
        using var scope = factory.Scope();
        Assert.NotNull(scope.Get<IEntityService>());
        Assert.NotNull(scope.Get<EntityService>());
        Assert.NotNull(scope.Get<IEntityLocationService>());
    }
}
