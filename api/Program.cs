/*
 * Builds and runs the web host. Services are registered partly through the built-in collection and
 * partly through an Autofac container. The app is then built, two static settings are copied from
 * configuration, the SQLite schema is created if absent, and the message hub is mapped. Each
 * incoming token passes two checks: on the hub path it is read from the query string, and after
 * normal validation a blacklist check through ITokenValidationService can still fail it.
 * Repositories, the unit of work and the implementation services each get one instance per
 * lifetime scope, which in a web request means one per request.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Data.Services.Contract;
using Data.Services.Implementation;
using Data.Services.BaseServices;
using Data.Utility.Helpers;
using Database;
using Google.Cloud.Storage.V1;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Models.DB.Roles;
using Models.DB.Users;
using Models.Dto;
using System.Text;

var builder = WebApplication.CreateBuilder(args);

// ConfigureContainer<ContainerBuilder> below depends on this factory being the one the host uses.
builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
// The connection string is read from the resolved IConfiguration each time options are built, so
// the SQLite location comes from ConnectionStrings:DefaultConnection.
builder.Services.AddDbContext<ApplicationDbContext>((services, options) =>
    options.UseSqlite(services.GetRequiredService<IConfiguration>().GetConnectionString("DefaultConnection")));
builder.Services.AddIdentityCore<User>().AddRoles<Role>().AddEntityFrameworkStores<ApplicationDbContext>();
builder.Services.AddAutoMapper(_ => { }, typeof(MappingProfile).Assembly);
builder.Services.AddLocalization(options => options.ResourcesPath = "Resources");
// Hub method parameters are not resolved from the container unless they are marked to be.
builder.Services.AddSignalR(options => options.DisableImplicitFromServicesParameters = true);
builder.Services.Configure<GCSConfigOptions>(builder.Configuration.GetSection("GCSConfigOptions"));
builder.Services.AddSingleton<MimeTypeResolver>();
// JWT bearer with the key, issuer and audience JwtService signs with; the hub reads the token from access_token.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
// Configure<IConfiguration> defers this lambda until the bearer options are first requested, so
// the Jwt settings are read from the final configuration.
builder.Services.AddOptions<JwtBearerOptions>(JwtBearerDefaults.AuthenticationScheme).Configure<IConfiguration>((options, configuration) =>
{
    options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidIssuer = configuration["Jwt:Issuer"],
        ValidAudience = configuration["Jwt:Audience"],
        // Without a key (set Jwt:Key through the environment) no token validates.
        IssuerSigningKey = string.IsNullOrEmpty(configuration["Jwt:Key"]) ? null : new SymmetricSecurityKey(Encoding.ASCII.GetBytes(configuration["Jwt:Key"])),
    };
    options.Events = new JwtBearerEvents
    {
        OnMessageReceived = context =>
        {
            // Browser WebSocket and server-sent event requests cannot carry an Authorization
            // header, so on the hub path the token comes from the query; other paths keep using
            // the header.
            if (context.Request.Path.StartsWithSegments("/hubs/message")) context.Token = context.Request.Query["access_token"];
            return Task.CompletedTask;
        },
        OnTokenValidated = context =>
        {
            // This runs only after signature, issuer and audience have passed, so a blacklisted
            // token is rejected even when it is otherwise valid; the service comes from the
            // request's scope.
            if (context.HttpContext.RequestServices.GetRequiredService<ITokenValidationService>().IsTokenBlacklisted(context.SecurityToken))
                context.Fail("The token is blacklisted.");
            return Task.CompletedTask;
        },
    };
});

builder.Host.ConfigureContainer<ContainerBuilder>(container =>
{
    // UnitOfWork's repositories and BaseService's required UnitOfWork and Mapper are filled by the container.
    container.RegisterGeneric(typeof(Repository<,>)).As(typeof(IRepository<,>)).InstancePerLifetimeScope();
    container.RegisterType<UnitOfWork>().As<IUnitOfWork>().PropertiesAutowired().InstancePerLifetimeScope();
    // Only classes whose namespace is exactly Data.Services.Implementation are registered, under
    // all their interfaces; sub-namespaces are not picked up.
    container.RegisterAssemblyTypes(typeof(BaseService).Assembly)
        .Where(type => type.Namespace == "Data.Services.Implementation")
        .AsImplementedInterfaces().InstancePerLifetimeScope();
    // EntityService also as itself, for its public calls outside IEntityService.
    container.RegisterType<Data.Services.Implementation.EntityService>().AsSelf().InstancePerLifetimeScope();
});

var app = builder.Build();
// The key is set once after Build and is shared by every later Decrypt call.
EncryptionHelper.Key = app.Configuration["Encryption:Key"] ?? string.Empty;
// The storage stand-in keeps each bucket as a folder under this one.
StorageClient.Folder = app.Configuration["GCSConfigOptions:LocalStorageFolder"] ?? StorageClient.Folder;

// A scope is needed because the DbContext is scoped. EnsureCreated builds the schema only when the
// database does not exist and applies no migrations.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();
}

// This is the same path that OnMessageReceived compares against.
app.MapHub<MessageHubService>("/hubs/message");

app.Run();

public partial class Program;
