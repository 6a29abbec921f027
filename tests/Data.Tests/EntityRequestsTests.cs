/*
 * Checks the request flow between an entity and its admin through IEntityRequestService: adding
 * location requests, reading them back for each side, listing with filters and pending counts,
 * deciding their status, and the accepted-then-added step. Each test seeds its own admin, entity
 * user, category and link row through the DbContext, with new GUID user names, so tests sharing
 * the fixture's database don't collide. Reads and decisions mostly run in a second scope, so they
 * query the database rather than objects the seeding context already tracks.
 */
using Data.Services.Contract;
using Data.Utility.Constants;
using Database;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Models.DB.CategoriesSpecialty;
using Models.DB.Users;
using Models.Dto;
using Models.VM;

namespace Data.Tests;

/// <summary>Requests an entity sends its admin.</summary>
public class EntityRequestsTests(AppFactory factory) : IClassFixture<AppFactory>
{
    /// <summary>
    /// The request type as the int that the service methods take.
    /// </summary>
    private const int Location = (int)EntityRequestType.Location;

    /// <summary>An admin and one entity of theirs: (admin id, entity user id, user-entity id).</summary>
    private static async Task<(string Admin, string Entity, long UserEntityId)> AddAdminWithEntity(IServiceScope scope)
    {
        // Two saves are needed: the link row uses the generated ids of both users and the
        // category.
        var db = scope.Get<ApplicationDbContext>();
        var admin = new User { UserName = Guid.NewGuid().ToString("N"), FirstName = "Ada" };
        var entity = new User { UserName = Guid.NewGuid().ToString("N"), FirstName = "Clinic", LastName = "North" };
        var category = new Category { Name = "Care" };
        db.Users.AddRange(admin, entity);
        db.Categories.Add(category);
        await db.SaveChangesAsync();
        var userEntity = new UserEntity { EntityId = entity.Id, UserId = admin.Id, CategoryId = category.Id, EntityType = (int)EntityTypes.Entity };
        db.UserEntities.Add(userEntity);
        await db.SaveChangesAsync();
        return (admin.Id, entity.Id, userEntity.Id);
    }

    private static async Task<long> AddLocationRequest(IServiceScope scope, long userEntityId, string title)
    {
        Assert.True(await scope.Get<IEntityRequestService>().Add(new LocationVM { Title = title }, userEntityId, Location));
        // Add returns only a bool. The new request's id is taken as the highest id under this
        // link, which is the newest one.
        return scope.Get<ApplicationDbContext>().EntityRequests.Where(x => x.UserEntityId == userEntityId).Max(x => x.Id);
    }

    /// <summary>A member of the anonymous object that GetAll puts into SearchPage.Data.</summary>
    private static T Member<T>(SearchPage page, string name) => (T)page.Data!.GetType().GetProperty(name)!.GetValue(page.Data)!;

    [Fact]
    public async Task AddThenGet_ShowsTheRequestToItsEntityAndItsAdminOnly()
    {
        using var scope = factory.Scope();
        var (admin, entity, userEntityId) = await AddAdminWithEntity(scope);
        var id = await AddLocationRequest(scope, userEntityId, "North wing");

        using var read = factory.Scope();
        var service = read.Get<IEntityRequestService>();
        // The entity reads its own request with the entity role and true. A new request starts as
        // Pending.
        var seenByEntity = service.Get((int)id, entity, RolesConstant.EntityRole, "Europe/Paris", true);
        Assert.Equal("North wing", Assert.IsType<LocationVM>(seenByEntity.Obj).Title);
        Assert.Equal((int)EntityRequestStatus.Pending, seenByEntity.Status);
        Assert.NotNull(service.Get((int)id, admin, "Admin", "", false));
        // A user who is neither the entity nor its admin gets null rather than an error.
        Assert.Null(service.Get((int)id, "someone-else", "Admin", "", false));
        // The overload taking only the long id skips the viewer check.
        var plain = await service.Get(id);
        Assert.Equal(userEntityId, plain.UserEntityId);
        Assert.Equal(Location, plain.RequestType);
    }

    [Fact]
    public async Task GetAll_FiltersByStatusAndSearchTermAndCountsPending()
    {
        using var scope = factory.Scope();
        var (admin, entity, userEntityId) = await AddAdminWithEntity(scope);
        await AddLocationRequest(scope, userEntityId, "North wing");
        var south = await AddLocationRequest(scope, userEntityId, "South wing");
        await scope.Get<IEntityRequestService>().ChangeStatus(south, (int)EntityRequestStatus.Rejected, admin);

        using var read = factory.Scope();
        var service = read.Get<IEntityRequestService>();
        // Status 0 lists both requests, including the rejected one. The pending count is 1,
        // because South was rejected.
        var all = service.GetAll(Location, admin, "Admin", "", 0, false, new SearchPage());
        Assert.Equal(2, all.TotalCount);
        Assert.Equal(1, Member<int>(all, "totalPendingRequestLocation"));
        Assert.Equal(entity, Member<List<EntityRequestDto>>(all, "Data")[0].UserEntity.EntityId);

        // Filtering by Rejected, as seen by the entity, leaves only South.
        var rejected = service.GetAll(Location, entity, RolesConstant.EntityRole, "", (int)EntityRequestStatus.Rejected, true, new SearchPage());
        Assert.Equal("South wing", ((LocationVM)Member<List<EntityRequestDto>>(rejected, "Data").Single().Obj).Title);
        // "north" matches "North wing", so the search ignores case.
        var searched = service.GetAll(Location, admin, "Admin", "", 0, false, new SearchPage { SearchTerm = "north" });
        Assert.Equal(1, searched.TotalCount);
        Assert.Equal(1, service.GetTotalPendingRequest(admin, false));
        Assert.Equal(1, service.GetTotalPendingRequest(entity, true, Location));
        // Counting per type gives 0 for Category, since only location requests exist.
        Assert.Equal(0, service.GetTotalPendingRequest(entity, true, (int)EntityRequestType.Category));
    }

    [Fact]
    public async Task ChangeStatus_ChecksWhoMayAcceptOrCancelAndRefusesASecondDecision()
    {
        using var scope = factory.Scope();
        var (admin, entity, userEntityId) = await AddAdminWithEntity(scope);
        var id = await AddLocationRequest(scope, userEntityId, "East wing");
        var cancelled = await AddLocationRequest(scope, userEntityId, "West wing");

        using var act = factory.Scope();
        var service = act.Get<IEntityRequestService>();
        var notFound = await Assert.ThrowsAsync<Exception>(() => service.ChangeStatus(id, (int)EntityRequestStatus.Accepted, "other-admin"));
        Assert.Equal(ExceptionErrors.RequestNotFound, notFound.Message);
        var accepted = await service.ChangeStatus(id, (int)EntityRequestStatus.Accepted, admin);
        Assert.Equal((int)EntityRequestStatus.Accepted, accepted.Status);
        // A request that has already been accepted cannot be rejected.
        await Assert.ThrowsAsync<Exception>(() => service.ChangeStatus(id, (int)EntityRequestStatus.Rejected, admin));
        // The admin may not cancel; the entity that sent the request can (next line).
        await Assert.ThrowsAsync<Exception>(() => service.ChangeStatus(cancelled, (int)EntityRequestStatus.Cancelled, admin));
        await service.ChangeStatus(cancelled, (int)EntityRequestStatus.Cancelled, entity);
        var missing = await Assert.ThrowsAsync<Exception>(() => service.ChangeStatus(-1, (int)EntityRequestStatus.Accepted, admin));
        Assert.Equal(ExceptionErrors.DataNotFound, missing.Message);

        // The admin no longer sees or counts the cancelled request.
        Assert.Equal(1, service.GetAll(Location, admin, "Admin", "", 0, false, new SearchPage()).TotalCount);
        // With one request accepted and the other cancelled, the admin's KPIs are (1, 0, 0).
        Assert.Equal((1, 0, 0), service.GetKPIs(Location, admin, "Admin"));
    }

    [Fact]
    public async Task AcceptedRequest_GivesItsEntityAndIsMarkedAdded()
    {
        using var scope = factory.Scope();
        var (admin, entity, userEntityId) = await AddAdminWithEntity(scope);
        var id = (int)await AddLocationRequest(scope, userEntityId, "Annex");

        // This scope is disposed before the next one is opened, so the acceptance is read fresh by
        // a new context.
        using (var early = factory.Scope())
        {
            // Before acceptance the entity id is withheld, with this exact message.
            var error = await Assert.ThrowsAsync<Exception>(() => early.Get<IEntityRequestService>().CheckAndGetEntityId(id, admin));
            Assert.Equal("Request is not accepted", error.Message);
            await early.Get<IEntityRequestService>().ChangeStatus(id, (int)EntityRequestStatus.Accepted, admin);
        }

        using var act = factory.Scope();
        var service = act.Get<IEntityRequestService>();
        // Once the request is accepted, its admin gets the entity's user id.
        Assert.Equal(entity, await service.CheckAndGetEntityId(id, admin));
        await Assert.ThrowsAsync<Exception>(() => service.CheckAndGetEntityId(id, "other-admin"));
        // Marking the request added checks the admin in the same way as reading the entity id.
        await Assert.ThrowsAsync<Exception>(() => service.UpdateIsAddedStatus(id, "other-admin"));
        Assert.True(await service.UpdateIsAddedStatus(id, admin));
        // After it is marked added, the entity's KPIs show the request in the third slot: (0, 0,
        // 1).
        Assert.Equal((0, 0, 1), service.GetKPIs(Location, entity, RolesConstant.EntityRole));
    }
}
