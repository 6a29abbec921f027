using Autofac;
using Autofac.Extensions.DependencyInjection;
using Data.Services.BaseServices;
using Data.Utility.Helpers;
using Database;
using Microsoft.EntityFrameworkCore;
using Models.DB.Roles;
using Models.DB.Users;

var builder = WebApplication.CreateBuilder(args);

builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
builder.Services.AddDbContext<ApplicationDbContext>((services, options) =>
    options.UseSqlite(services.GetRequiredService<IConfiguration>().GetConnectionString("DefaultConnection")));
builder.Services.AddIdentityCore<User>().AddRoles<Role>().AddEntityFrameworkStores<ApplicationDbContext>();
builder.Services.AddAutoMapper(_ => { }, typeof(MappingProfile).Assembly);

builder.Host.ConfigureContainer<ContainerBuilder>(container =>
{
    // UnitOfWork's repositories and BaseService's required UnitOfWork and Mapper are filled by the container.
    container.RegisterGeneric(typeof(Repository<,>)).As(typeof(IRepository<,>)).InstancePerLifetimeScope();
    container.RegisterType<UnitOfWork>().As<IUnitOfWork>().PropertiesAutowired().InstancePerLifetimeScope();
    container.RegisterAssemblyTypes(typeof(BaseService).Assembly)
        .Where(type => type.Namespace == "Data.Services.Implementation")
        .AsImplementedInterfaces().InstancePerLifetimeScope();
    // EntityService also as itself, for its public calls outside IEntityService.
    container.RegisterType<Data.Services.Implementation.EntityService>().AsSelf().InstancePerLifetimeScope();
});

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();
}

app.Run();

public partial class Program;
