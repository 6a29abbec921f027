/*
 * Checks that the test host starts with a reachable database and wired services, then covers the
 * small services one by one: auth, two-factor, refresh tokens, tenants, settings, OTP,
 * appointments, visits and notifications. Each test works in a scope from `AppFactory` and adds
 * its own users through `AddUser`. Where it matters, a second scope reads the data back, so values
 * come from the database and not from entities the first context still tracks.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Models.DB;
using Models.DB.Auth;
using Models.DB.Customers;
using Models.DB.Users;
using Models.VM;

namespace Data.Tests;

public class StartAndSmallServicesTests(AppFactory factory) : IClassFixture<AppFactory>
{
    /// <summary>
    /// The user is saved before the setting is added, so `user.Id` is filled in when the setting is
    /// stored. With a null timezone, no setting row is made.
    /// </summary>
    private async Task<User> AddUser(IServiceScope scope, string timezone = null)
    {
        var db = scope.Get<ApplicationDbContext>();
        var user = new User { UserName = Guid.NewGuid().ToString("N"), Email = "u@example.com" };
        db.Users.Add(user);
        await db.SaveChangesAsync();
        if (timezone != null) await scope.Get<ISettingService>().Add(timezone, user.Id);
        return user;
    }

    [Fact]
    public void Start_CreatesSchemaAndFillsServices()
    {
        using var scope = factory.Scope();
        Assert.True(scope.Get<ApplicationDbContext>().Database.CanConnect());
        // The cast works only while `ITenantService` resolves to a `BaseService` subtype. The
        // check shows that its mapper and unit of work, with the unit of work's tenant, were
        // injected.
        var service = (BaseService)scope.Get<ITenantService>();
        Assert.NotNull(service.Mapper);
        Assert.NotNull(((UnitOfWork)service.UnitOfWork).Tenant);
    }

    [Fact]
    public async Task GetUser_LoadsTenantSettingsAndTwoFactor()
    {
        using var scope = factory.Scope();
        var tenantId = await scope.Get<ITenantService>().Add(new Tenant { Name = "Acme" });
        var user = await AddUser(scope, "Europe/Paris");
        // The tenant is set on the tracked user and saved through the same context.
        user.TenantId = tenantId;
        await scope.Get<ApplicationDbContext>().SaveChangesAsync();
        await scope.Get<IAuthService>().AddOrUpdateTwoFactorAuth(new UserTwoFactorAuth { UserId = user.Id, IsEnabled = true });

        using var read = factory.Scope();
        // A fresh scope makes `GetUser` load the tenant, settings and two-factor row itself.
        var loaded = await read.Get<IAuthService>().GetUser(user.Id);
        Assert.Equal("Acme", loaded.Tenant.Name);
        Assert.Equal("Europe/Paris", loaded.Settings.Timezone);
        Assert.True(loaded.UserTwoFactorAuth.IsEnabled);
    }

    [Fact]
    public async Task TwoFactor_AddThenUpdate_KeepsOneRow()
    {
        using var scope = factory.Scope();
        var user = await AddUser(scope);
        var auth = scope.Get<IAuthService>();
        var model = new UserTwoFactorAuth { UserId = user.Id, Type = 1 };
        // The same model object is passed twice. The second call updates the existing row and
        // returns the same id, so one row with `Type` 2 remains.
        var id = await auth.AddOrUpdateTwoFactorAuth(model);
        model.Type = 2;
        Assert.Equal(id, await auth.AddOrUpdateTwoFactorAuth(model));
        var rows = scope.Get<ApplicationDbContext>().UserTwoFactorAuths.Where(x => x.UserId == user.Id).ToList();
        Assert.Equal(2, Assert.Single(rows).Type);
    }

    [Fact]
    public async Task RefreshToken_AddGetDelete()
    {
        using var scope = factory.Scope();
        var auth = scope.Get<IAuthService>();
        var userId = Guid.NewGuid();
        await auth.AddRefreshToken(new UserRefreshToken { UserId = userId, RefreshToken = "r1" });
        var token = await auth.GetRefreshToken(userId);
        Assert.Equal("r1", token.RefreshToken);
        Assert.True(await auth.DeleteRefreshToken(token));
        Assert.Null(await auth.GetRefreshToken(userId));
    }

    [Fact]
    public async Task Tenant_AddGetUpdate()
    {
        using var scope = factory.Scope();
        var tenants = scope.Get<ITenantService>();
        var id = await tenants.Add(new Tenant { Name = "One" });
        var tenant = await tenants.Get(id);
        tenant.Name = "Two";
        Assert.Equal(id, await tenants.Update(tenant));
        using var read = factory.Scope();
        Assert.Equal("Two", (await read.Get<ITenantService>().Get(id)).Name);
    }

    [Fact]
    public async Task Settings_AddGetUpdate_UnchangedTimezoneSavesNothing()
    {
        using var scope = factory.Scope();
        var user = await AddUser(scope);
        var settings = scope.Get<ISettingService>();
        Assert.Null(await settings.Get(user.Id));
        Assert.True(await settings.Add("UTC", user.Id));
        // Updating to the timezone already stored still returns true.
        Assert.True(await settings.Update("UTC", user.Id));
        Assert.True(await settings.Update("Asia/Tokyo", user.Id));
        Assert.Equal("Asia/Tokyo", (await settings.Get(user.Id)).Timezone);
    }

    [Fact]
    public async Task Otp_AddGetDelete_OnlyEntityType()
    {
        using var scope = factory.Scope();
        var otps = scope.Get<IOtpValidationService>();
        // A row of `Type` 2 for the same data is not returned by `GetEntityOTP`. Only the `Type` 1
        // row is, and after it is deleted, none is found.
        await otps.Add(new OTPValidation { Data = "entity-1", Type = 2, Code = "x" });
        Assert.Null(await otps.GetEntityOTP("entity-1"));
        await otps.Add(new OTPValidation { Data = "entity-1", Type = 1, Code = "123456" });
        var otp = await otps.GetEntityOTP("entity-1");
        Assert.Equal("123456", otp.Code);
        Assert.True(await otps.Delete(otp.Id));
        Assert.Null(await otps.GetEntityOTP("entity-1"));
    }

    [Fact]
    public async Task AppointmentAndVisit_AreStored()
    {
        using var scope = factory.Scope();
        var customerId = Guid.NewGuid();
        Assert.True(await scope.Get<IAppointmentService>().Add(new AppointmentVM { CustomerId = customerId, AppointmentDate = DateTime.UtcNow, Notes = "first" }));
        Assert.True(await scope.Get<IVisitService>().Add(new VisitVM { CustomerId = customerId, VisitDate = DateTime.UtcNow }));
        var db = scope.Get<ApplicationDbContext>();
        Assert.Equal("first", db.Appointments.Single(x => x.CustomerId == customerId).Notes);
        Assert.Single(db.Visits.Where(x => x.CustomerId == customerId));
    }

    [Fact]
    public async Task Notifications_PagedInTimezone_ThenMarkedRead()
    {
        using var scope = factory.Scope();
        var sender = await AddUser(scope);
        var receiver = await AddUser(scope);
        var other = await AddUser(scope);
        var notifications = scope.Get<INotificationService>();
        var sent = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        // Three messages go to the receiver, one minute apart. A message the receiver sent without
        // a recipient also counts for them, and one to another user does not.
        for (var i = 0; i < 3; i++)
            await notifications.Add(new Notification { NotifyById = sender.Id, NotifyToId = receiver.Id, Message = $"m{i}", TimeSent = sent.AddMinutes(i) });
        await notifications.Add(new Notification { NotifyById = receiver.Id, Message = "own" });
        await notifications.Add(new Notification { NotifyById = sender.Id, NotifyToId = other.Id, Message = "not mine" });

        // Four notifications in pages of 2 give two pages. Page 1 holds "own" and then m2, the
        // latest of the three sent messages.
        var page = await notifications.GetAll(receiver.Id, "Asia/Tokyo", new SearchPage { CurrentPage = 1, PageSize = 2 });
        Assert.Equal(4, page.TotalCount);
        Assert.Equal(2, page.TotalPages);
        Assert.True(page.HasNext);
        var data = Assert.IsType<List<Models.Dto.NotificationDto>>(page.Data);
        Assert.Equal("own", data[0].Message);
        // m2 was sent at 12:02 UTC. Tokyo is 9 hours ahead, so it comes back as 21:02.
        Assert.Equal(sent.AddMinutes(2).AddHours(9), data[1].TimeSent);

        // Once all are marked read, the receiver's count drops to 0 and `Data` is null. The other
        // user still has its one notification, so marking acts only on the given user.
        Assert.True(await notifications.MarkAllAsRead(receiver.Id));
        var after = await notifications.GetAll(receiver.Id, "UTC", new SearchPage());
        Assert.Equal(0, after.TotalCount);
        Assert.Null(after.Data);
        Assert.Equal(1, (await notifications.GetAll(other.Id, "UTC", new SearchPage())).TotalCount);
    }
}
