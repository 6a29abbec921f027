/*
 * Exercises the referral service end to end against the database built by the shared AppFactory
 * fixture, so every test first builds its own tenant, admin and entities with fresh GUID user
 * names to stay apart from the other tests. AddNetwork and AddCustomer write rows straight through
 * the context. Refer and ToEntities then drive IReferService.Add, and Referrals and Statuses read
 * the resulting rows back in path order. Most tests act in one scope and assert in another, so
 * results come from the database rather than from entities the acting context already tracks.
 */
using Data.Services.Contract;
using Data.Utility.Constants;
using Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Models.DB;
using Models.DB.CategoriesSpecialty;
using Models.DB.Clients;
using Models.DB.Users;
using Models.Dto.Clients;
using Models.VM;

namespace Data.Tests;

/// <summary>Referring customers between an admin and entities, their lists, statuses and counts.</summary>
public class ReferralsTests(AppFactory factory) : IClassFixture<AppFactory>
{
    /// <summary>A tenant admin with entities of one category, made fresh for each test.</summary>
    private sealed record Network(string Admin, Guid TenantId, string[] Entities, long[] UserEntityIds);

    /// <summary>
    /// Links each entity user to the admin through a UserEntity in one category; the returned
    /// Entities and UserEntityIds arrays are parallel by index. The first save comes before the
    /// links are built, so any key the store generates, such as the category's, is already set when
    /// the links read it. Only the admin belongs to the tenant.
    /// </summary>
    private static async Task<Network> AddNetwork(IServiceScope scope, int entities = 3)
    {
        var db = scope.Get<ApplicationDbContext>();
        var tenant = new Tenant { Id = Guid.NewGuid(), Name = "Acme Care", Address = "1 Main St" };
        var admin = new User { UserName = Guid.NewGuid().ToString("N"), FirstName = "Ada", LastName = "Admin", Email = "ada@example.com", Tenant = tenant };
        var category = new Category { Name = "Cardiology", Color = "#ff0000" };
        var users = Enumerable.Range(0, entities)
            .Select(i => new User { UserName = Guid.NewGuid().ToString("N"), FirstName = $"Clinic{i}", LastName = "Care", Email = $"clinic{i}@example.com" })
            .ToArray();
        db.Users.Add(admin);
        db.Users.AddRange(users);
        db.Categories.Add(category);
        await db.SaveChangesAsync();
        var userEntities = users
            .Select(u => new UserEntity { EntityId = u.Id, UserId = admin.Id, CategoryId = category.Id, EntityType = (int)EntityTypes.Entity })
            .ToArray();
        db.UserEntities.AddRange(userEntities);
        await db.SaveChangesAsync();
        return new Network(admin.Id, tenant.Id, users.Select(u => u.Id).ToArray(), userEntities.Select(u => u.Id).ToArray());
    }

    /// <summary>
    /// Adds a customer owned by ownerId with preferred language 1, which
    /// GetCustomerReferralsCompleted later reports back. The first name also forms the email, so a
    /// test can tell customers apart by name.
    /// </summary>
    private static async Task<Guid> AddCustomer(IServiceScope scope, string ownerId, string firstName = "Carl")
    {
        var db = scope.Get<ApplicationDbContext>();
        var customer = new Customer { FirstName = firstName, LastName = "Client", Email = $"{firstName}@example.com", UserId = ownerId, PreferredLanguage = 1 };
        db.Clients.Add(customer);
        await db.SaveChangesAsync();
        return customer.Id;
    }

    /// <summary>
    /// PathOrder follows argument order starting at 1, so the entities (A, B) become orders 1 and
    /// 2. No service providers are set; tests that need them add them to the result.
    /// </summary>
    private static CustomerReferVM ToEntities(Guid customerId, int pathType, params string[] entities) => new()
    {
        CustomerId = customerId,
        PathType = pathType,
        CustomerNotes = "needs a check-up",
        Notes = "urgent",
        EntitiesIdAddress = entities.Select((id, i) => new CustomerReferEntityAddressDto { Id = id, PathOrder = i + 1 }).ToArray()
    };

    /// <summary>Refers a new customer of the admin; gives the group id and the referrals in path order.</summary>
    private static async Task<(Guid Group, InOutBound[] Referrals)> Refer(IServiceScope scope, Network net, int pathType, params string[] entities)
    {
        var customerId = await AddCustomer(scope, net.Admin);
        // The admin is passed as both user arguments. Add returns success, the group id, whether a
        // single referral was made, and that referral's id.
        var (ok, group, _, _) = await scope.Get<IReferService>().Add(ToEntities(customerId, pathType, entities), net.Admin, net.Admin, net.TenantId);
        Assert.True(ok);
        return (group, await Referrals(scope, group));
    }

    private static async Task<InOutBound[]> Referrals(IServiceScope scope, Guid group)
    {
        // A child scope gives a fresh context, so the query reads current database values instead
        // of instances an earlier context already tracks with stale status.
        using var read = scope.ServiceProvider.CreateScope();
        return await read.Get<ApplicationDbContext>().InOutBounds.Include(x => x.Customer)
            .Where(x => x.GroupId == group).OrderBy(x => x.PathOrder).ToArrayAsync();
    }

    /// <summary>
    /// Every change sends the same rejection notes, which the decline test reads back. The bound
    /// type defaults to inbound, the receiving side's view.
    /// </summary>
    private static Task<(bool, Guid)> Change(IServiceScope scope, long id, BoundStatus status, string userId, BoundType type = BoundType.InBound)
        => scope.Get<IReferService>().ChangeStatus(new IOBoundStatusVM { Id = id, Status = (int)status, BoundType = (int)type, RejectionNotes = "no slot" }, userId);

    /// <summary>
    /// Because Referrals orders by PathOrder, the array lines up with the entity order given to
    /// ToEntities.
    /// </summary>
    private static int[] Statuses(InOutBound[] referrals) => referrals.Select(x => x.Status).ToArray();

    [Fact]
    public async Task Add_SingleReferral_IsPendingMarksTheCustomerAndWritesATrail()
    {
        using var scope = factory.Scope();
        var net = await AddNetwork(scope, 1);
        var customerId = await AddCustomer(scope, net.Admin);
        var refer = scope.Get<IReferService>();

        // With one entity, Add reports single as true and returns the referral id, which Get uses
        // below.
        var (ok, group, single, id) = await refer.Add(ToEntities(customerId, 1, net.Entities[0]), net.Admin, net.Admin, net.TenantId);
        Assert.True(ok && single);

        // A second scope reads what the first one saved.
        using var read = factory.Scope();
        var dto = await read.Get<IReferService>().Get(id);
        Assert.Equal((int)BoundStatus.Pending, dto.Status);
        Assert.Equal(group, dto.GroupId);
        Assert.Equal("Clinic0", dto.ReferTo.FirstName);
        Assert.Equal("Ada", dto.ReferBy.FirstName);
        // Adding a referral sets IsReferred on the customer and writes one trail of type Refer
        // that points at the referred entity.
        Assert.True(read.Get<ApplicationDbContext>().Clients.Single(x => x.Id == customerId).IsReferred);
        var trail = read.Get<ApplicationDbContext>().Trails.Single(x => x.CustomerId == customerId);
        Assert.Equal((int)TrailTypes.Refer, trail.Type);
        Assert.Equal(net.Entities[0], trail.ReferToId);

        // A customer who is already referred cannot be referred again; Add throws a plain
        // Exception with this message.
        var again = await Assert.ThrowsAsync<Exception>(() => read.Get<IReferService>().Add(ToEntities(customerId, 1, net.Entities[0]), net.Admin, net.Admin, net.TenantId));
        Assert.Equal("Customer is already referred", again.Message);
    }

    [Fact]
    public async Task Add_DefinedPathSendsTheFirstOnly_DrivenPathAndAdminReferralWait()
    {
        using var scope = factory.Scope();
        var net = await AddNetwork(scope);

        var (_, defined) = await Refer(scope, net, (int)ReferralPathType.Defined, net.Entities);
        // On a defined path, the first entity's status differs from the two waiting entities,
        // which share a status. On a driven path, all three share that waiting status.
        Assert.Equal(new[] { 3, 5, 5 }, Statuses(defined));
        var (_, driven) = await Refer(scope, net, (int)ReferralPathType.Driven, net.Entities);
        Assert.Equal(new[] { 5, 5, 5 }, Statuses(driven));
        var (drivenSaved, _, drivenSingle, drivenId) = await scope.Get<IReferService>().Add(ToEntities(await AddCustomer(scope, net.Admin), 2, net.Entities), net.Admin, net.Admin, net.TenantId);
        // For a driven path with several entities, Add still saves but reports single as false and
        // returns id 0.
        Assert.Equal((true, false, 0L), (drivenSaved, drivenSingle, drivenId));

        // The first entity carries a service provider, and the referral to the second entity is
        // expected to be assigned to the admin.
        var mixed = ToEntities(await AddCustomer(scope, net.Admin), 2, net.Entities[0], net.Entities[1]);
        mixed.EntitiesIdAddress[0].ServiceProviders = [new() { Id = net.Entities[2] }];
        var (_, mixedGroup, _, _) = await scope.Get<IReferService>().Add(mixed, net.Admin, net.Admin, net.TenantId);
        Assert.Equal((int)BoundStatus.AssignedToAdmin, (await Referrals(scope, mixedGroup)).Single(x => x.ReferToId == net.Entities[1]).Status);

        var nobody = await AddCustomer(scope, net.Admin);
        // A request with no entities and AdminId ["null"] fails without writing any referral rows
        // or marking the customer as referred.
        Assert.False((await scope.Get<IReferService>().Add(new CustomerReferVM { CustomerId = nobody, AdminId = ["null"] }, net.Admin, net.Admin, net.TenantId)).Item1);
        Assert.False(scope.Get<ApplicationDbContext>().InOutBounds.Any(x => x.CustomerId == nobody));
        Assert.False(scope.Get<ApplicationDbContext>().Clients.Single(x => x.Id == nobody).IsReferred);

        // In the reverse direction, an entity refers its own customer to the admin, which yields
        // one pending referral addressed to the admin.
        var customerId = await AddCustomer(scope, net.Entities[0]);
        var toAdmin = new CustomerReferVM { CustomerId = customerId, AdminId = [net.Admin] };
        var (_, group, _, _) = await scope.Get<IReferService>().Add(toAdmin, net.Entities[0], net.Entities[0], net.TenantId);
        var adminReferral = Assert.Single(await Referrals(scope, group));
        Assert.Equal(net.Admin, adminReferral.ReferToId);
        Assert.Equal((int)BoundStatus.Pending, adminReferral.Status);
    }

    [Fact]
    public async Task ChangeStatus_RefusesWrongStatusesAndStrangers_ReferrerMayCancel()
    {
        using var scope = factory.Scope();
        var net = await AddNetwork(scope, 2);
        var (_, referrals) = await Refer(scope, net, 1, net.Entities[0]);
        var id = referrals[0].Id;

        // The referrer accepting from the outbound side is rejected as invalid input. The
        // receiving entity cannot use the admin-cancel status or an arbitrary cast value.
        var invalid = await Assert.ThrowsAsync<Exception>(() => Change(scope, id, BoundStatus.Accepted, net.Admin, BoundType.OutBound));
        Assert.Equal(ExceptionErrors.InvalidInputData, invalid.Message);
        await Assert.ThrowsAsync<Exception>(() => Change(scope, id, BoundStatus.CancelledByAdmin, net.Entities[0]));
        await Assert.ThrowsAsync<Exception>(() => Change(scope, id, (BoundStatus)99, net.Entities[0]));
        // An entity that is not on the referral gets DataNotFound rather than a permission
        // message.
        var stranger = await Assert.ThrowsAsync<Exception>(() => Change(scope, id, BoundStatus.Declined, net.Entities[1]));
        Assert.Equal(ExceptionErrors.DataNotFound, stranger.Message);

        using var act = factory.Scope();
        // The referrer may cancel from the outbound side. Cancelling sets the cancelled status and
        // clears IsReferred, so the customer can be referred again.
        await Change(act, id, BoundStatus.CancelledByAdmin, net.Admin, BoundType.OutBound);
        var cancelled = (await Referrals(act, referrals[0].GroupId))[0];
        Assert.Equal((int)BoundStatus.CancelledByAdmin, cancelled.Status);
        Assert.False(cancelled.Customer.IsReferred);
    }

    [Fact]
    public async Task ChangeStatus_AcceptOnADrivenPath_CopiesTheCustomerAndCancelsTheOthers()
    {
        using var scope = factory.Scope();
        var net = await AddNetwork(scope);
        var (group, referrals) = await Refer(scope, net, (int)ReferralPathType.Driven, net.Entities);

        using var act = factory.Scope();
        // ChangeStatus returns the group of the changed referral alongside success.
        var (ok, changedGroup) = await Change(act, referrals[1].Id, BoundStatus.Accepted, net.Entities[1]);
        Assert.True(ok);
        Assert.Equal(group, changedGroup);
        var after = await Referrals(act, group);
        // After the middle entity accepts, the other two move to a shared status that differs from
        // the accepted one. The accepted row gets an acceptance date.
        Assert.Equal(new[] { 4, 1, 4 }, Statuses(after));
        Assert.NotNull(after[1].AcceptanceDate);
        // Accepting copies the customer into a new client owned by the accepting entity, with the
        // same first name.
        Assert.True(act.Get<ApplicationDbContext>().Clients.Any(x => x.UserId == net.Entities[1] && x.FirstName == "Carl"));
    }

    [Fact]
    public async Task ChangeStatus_DeclineOrCompletionMovesADefinedPathToTheNext_CompletedGivesItsCustomer()
    {
        using var scope = factory.Scope();
        var net = await AddNetwork(scope);
        var (declinedGroup, two) = await Refer(scope, net, 1, net.Entities[0], net.Entities[1]);
        var (completedGroup, three) = await Refer(scope, net, 1, net.Entities);

        using var act = factory.Scope();
        // Declining the head of a two-entity defined path hands the second entity the status the
        // head of a fresh defined path has ({3,5,5} above). The notes are stored, and the customer
        // is no longer marked as referred.
        await Change(act, two[0].Id, BoundStatus.Declined, net.Entities[0]);
        var declined = await Referrals(act, declinedGroup);
        Assert.Equal(new[] { 2, 3 }, Statuses(declined));
        Assert.Equal("no slot", declined[0].RejectionNotes);
        Assert.False(declined[0].Customer.IsReferred);

        // Completion also moves the path on. The second entity takes the head status and the third
        // keeps waiting at 5.
        await Change(act, three[0].Id, BoundStatus.Completed, net.Entities[0]);
        Assert.Equal(new[] { 10, 3, 5 }, Statuses(await Referrals(act, completedGroup)));
        var completed = await act.Get<IReferService>().GetCustomerReferralsCompleted(three[0].Id);
        // The completed referral reports "Carl Client" as first and last name joined, entity 0's
        // link id, and the customer's language 1. A referral that is not completed gives null.
        Assert.Equal(("Carl Client", net.UserEntityIds[0], 1), (completed.CustomerName, completed.UserEntityId, completed.CustomerLanguage.Value));
        Assert.Null(await act.Get<IReferService>().GetCustomerReferralsCompleted(three[1].Id));
    }

    [Fact]
    public async Task SetAssignServiceProvider_LetsTheProviderActOnTheReferral()
    {
        using var scope = factory.Scope();
        var net = await AddNetwork(scope, 1);
        var db = scope.Get<ApplicationDbContext>();
        var providerUser = new User { UserName = Guid.NewGuid().ToString("N"), FirstName = "Pat", LastName = "Provider" };
        db.Users.Add(providerUser);
        await db.SaveChangesAsync();
        // The provider is linked to the same admin in entity 0's category, typed as a service
        // provider instead of an entity.
        var provider = new UserEntity { EntityId = providerUser.Id, UserId = net.Admin, CategoryId = db.UserEntities.Find(net.UserEntityIds[0]).CategoryId, EntityType = (int)EntityTypes.ServiceProvider };
        db.UserEntities.Add(provider);
        await db.SaveChangesAsync();
        var (group, referrals) = await Refer(scope, net, 1, net.Entities[0]);

        using var act = factory.Scope();
        var refer = act.Get<IReferService>();
        var vm = new IOBoundAssignServiceProviderVM { Id = referrals[0].Id, LinkEntityId = provider.Id };
        // Assigning with an admin id that does not own the link throws. With the real admin, the
        // assignment succeeds.
        await Assert.ThrowsAsync<Exception>(() => refer.SetAssignServiceProvider(vm, net.Entities[0], "other-admin", "Clinic0"));
        Assert.True(await refer.SetAssignServiceProvider(vm, net.Entities[0], net.Admin, "Clinic0"));

        var inbound = await refer.GetAllInBound(net.Entities[0], net.Admin, new SearchPage(), "");
        // The inbound list shows the assigned provider by full name. The provider's own user id
        // can then accept the referral.
        Assert.Equal("Pat Provider", Assert.Single((List<InOutBoundDto>)inbound.Data).AssignToName);
        await Change(act, referrals[0].Id, BoundStatus.Accepted, providerUser.Id);
        Assert.Equal((int)BoundStatus.Accepted, (await Referrals(act, group))[0].Status);
    }

    [Fact]
    public async Task GetAllInBound_FiltersAndExpiresReferralsOlderThan72Hours()
    {
        using var scope = factory.Scope();
        var net = await AddNetwork(scope, 2);
        var (_, first) = await Refer(scope, net, 1, net.Entities[0]);
        var (_, accepted) = await Refer(scope, net, 1, net.Entities[1]);
        await Change(scope, accepted[0].Id, BoundStatus.Accepted, net.Entities[1]);
        var customerId = await AddCustomer(scope, net.Admin, "Dora");
        var vm = ToEntities(customerId, 1, net.Entities[0]);
        vm.CustomerNotes = "knee pain";
        await scope.Get<IReferService>().Add(vm, net.Admin, net.Admin, net.TenantId);
        // Entity 0 receives three referrals it can see (first, Dora's, and the accepted one goes
        // to entity 1), plus one that is still waiting.
        await Refer(scope, net, 1, net.Entities[1], net.Entities[0]); // waits for the first, so not listed for entity 0
        var db = scope.Get<ApplicationDbContext>();
        // Back-dating by 73 hours puts both rows past the 72-hour limit. Only the one still
        // waiting for a response is expected to expire.
        db.InOutBounds.Find(first[0].Id).Created_at = DateTime.UtcNow.AddHours(-73);
        db.InOutBounds.Find(accepted[0].Id).Created_at = DateTime.UtcNow.AddHours(-73);
        await db.SaveChangesAsync();

        using var read = factory.Scope();
        var refer = read.Get<IReferService>();
        var all = await refer.GetAllInBound(net.Entities[0], net.Admin, new SearchPage(), "");
        var list = (List<InOutBoundDto>)all.Data;
        // Entity 0 sees two rows: the back-dated one, now expired, and Dora's pending one. The
        // waiting row is left out.
        Assert.Equal(2, all.TotalCount);
        // When the referrer is an admin, ReferBy carries the tenant name as first name and "Admin"
        // as its category.
        Assert.Equal("Acme Care", list[0].ReferBy.FirstName);
        Assert.Equal("Admin", list[0].ReferBy.Category.Name);
        Assert.Equal(new[] { "Expired", "Pending" }, list.Select(x => x.EnumStatusModel.Name).Order());
        // Listing writes the expiry to the database. Listing entity 1 leaves its accepted row
        // accepted despite its age.
        Assert.Equal((int)BoundStatus.Expired, read.Get<ApplicationDbContext>().InOutBounds.Find(first[0].Id).Status);
        await refer.GetAllInBound(net.Entities[1], net.Admin, new SearchPage(), "");
        Assert.Equal((int)BoundStatus.Accepted, read.Get<ApplicationDbContext>().InOutBounds.Find(accepted[0].Id).Status);

        // Search ignores case. Filter 1 finds "dora" in the customer's name, and filter 4 finds
        // "KNEE" in the customer notes.
        Assert.Equal(1, (await refer.GetAllInBound(net.Entities[0], net.Admin, new SearchPage { SearchTerm = "dora", FilterBy = 1 }, "")).TotalCount);
        Assert.Equal(1, (await refer.GetAllInBound(net.Entities[0], net.Admin, new SearchPage { SearchTerm = "KNEE", FilterBy = 4 }, "")).TotalCount);
    }

    [Fact]
    public async Task GetAllOutBound_FiltersByReferredEntityAndShowsTheLatestForOneCustomer()
    {
        using var scope = factory.Scope();
        var net = await AddNetwork(scope, 2);
        var (_, toFirst) = await Refer(scope, net, 1, net.Entities[0]);
        await Refer(scope, net, 1, net.Entities[1]);
        await Refer(scope, net, 2, net.Entities); // waits with the admin: not listed

        using var read = factory.Scope();
        var refer = read.Get<IReferService>();
        // The admin's outbound list holds the two defined-path referrals, and ReferTo carries the
        // entity's category name.
        var all = await refer.GetAllOutBound(net.Admin, net.Admin, new SearchPage(), "", null);
        Assert.Equal(2, all.TotalCount);
        Assert.Equal("Cardiology", ((List<InOutBoundDto>)all.Data)[0].ReferTo.Category.Name);
        // Filter 2 matches the referred entity's name, and filter 3 matches the category, so
        // "cardio" finds both rows.
        var byEntity = await refer.GetAllOutBound(net.Admin, net.Admin, new SearchPage { SearchTerm = "clinic1", FilterBy = 2 }, "", null);
        Assert.Equal(net.Entities[1], Assert.Single((List<InOutBoundDto>)byEntity.Data).ReferToId);
        var byCategory = await refer.GetAllOutBound(net.Admin, net.Admin, new SearchPage { SearchTerm = "cardio", FilterBy = 3 }, "", null);
        Assert.Equal(2, byCategory.TotalCount);
        // Passing a customer id narrows the list to that customer's referral.
        var one = await refer.GetAllOutBound(net.Admin, net.Admin, new SearchPage(), "", toFirst[0].CustomerId);
        Assert.Equal(toFirst[0].Id, Assert.Single((List<InOutBoundDto>)one.Data).Id);
    }

    [Fact]
    public async Task CountsKPIsAndDashboard_CountWhatEachSideSees()
    {
        using var scope = factory.Scope();
        var net = await AddNetwork(scope, 2);
        // Five rows in all: three single referrals to entity 0, plus a two-step path in which
        // entity 0 waits behind entity 1.
        var (_, accepted) = await Refer(scope, net, 1, net.Entities[0]);
        var (_, completed) = await Refer(scope, net, 1, net.Entities[0]);
        await Refer(scope, net, 1, net.Entities[0]);
        await Refer(scope, net, 1, net.Entities[1], net.Entities[0]);
        await Change(scope, accepted[0].Id, BoundStatus.Accepted, net.Entities[0]);
        await Change(scope, completed[0].Id, BoundStatus.Completed, net.Entities[0]);

        using var read = factory.Scope();
        var refer = read.Get<IReferService>();
        // Entity 0 has four inbound rows in total, of which CountInBound reports only two.
        Assert.Equal(2, refer.CountInBound(net.Entities[0]));
        Assert.Equal(5, refer.CountOutBound(net.Admin));
        Assert.Equal(4, refer.CountIOBoundsOfEntity(net.Entities[0], BoundType.InBound));
        Assert.Equal(5, refer.CountIOBoundsOfEntity(net.Admin, BoundType.OutBound));

        var inbound = refer.GetInboundKPIs(net.Entities[0]);
        // The inbound KPIs count three rows for entity 0, leaving out the waiting one, with one
        // pending, one accepted and one completed. The completed share is 1 of 3, and the int cast
        // of 33.3 gives 33.
        Assert.Equal((3, 1, 1, 1, 33), (inbound.TotalCount, inbound.PendingReferrals, inbound.AcceptanceRate, inbound.ServiceCompleted, (int)inbound.ServiceCompletedPercentage));
        var outbound = refer.GetOutboundKPIs(net.Admin, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1));
        // The outbound side counts all 5 rows, with 2 pending, and 1 completed out of 5 gives
        // 20.0. A date window that ends before today counts nothing.
        Assert.Equal((5, 2, 1, 1, 20.0), (outbound.TotalCount, outbound.PendingReferrals, outbound.AcceptanceRate, outbound.ServiceCompletedCount, outbound.ServiceCompletedPercentage));
        Assert.Equal(0, refer.GetOutboundKPIs(net.Admin, DateTime.UtcNow.AddDays(-3), DateTime.UtcNow.AddDays(-2)).TotalCount);

        // Only checks that building the dashboard for the admin does not throw.
        read.Get<IDashboardService>().Get(net.Admin);
    }

    [Fact]
    public async Task Escalation_ShowsWaitingEntitiesProceedsAndExpires()
    {
        using var scope = factory.Scope();
        var net = await AddNetwork(scope);
        var (driven, _) = await Refer(scope, net, 2, net.Entities);
        var (single, one) = await Refer(scope, net, 1, net.Entities[0]);

        using var act = factory.Scope();
        var refer = act.Get<IReferService>();
        // The driven group's details carry the customer notes and all three entities. All three
        // are also returned as proceeding candidates.
        var details = await refer.GetCustomerReferralsDetails(driven, net.Admin);
        Assert.Equal("needs a check-up", details.CustomerNotes);
        Assert.Equal(3, details.ReferralUsers.Count);
        Assert.Equal(3, (await refer.GetReferByGroupIdForProceeding(driven)).Count);

        // Proceeding to one chosen entity gives only that entity the head status, so the path
        // reads {5,5,3}.
        Assert.True(await refer.ReferralProceed(driven, net.Entities[2]));
        Assert.Equal(new[] { 5, 5, 3 }, Statuses(await Referrals(act, driven)));
        // Sending the first request of the group gives one more row that status, for two in all.
        await refer.SendFirstReferralRequestExceed24Hours(driven);
        Assert.Equal(2, Statuses(await Referrals(act, driven)).Count(x => x == 3));

        // A referral created just now is not expired by the 72-hour check. After back-dating it
        // past 72 hours, the same call expires it and clears IsReferred.
        await refer.ExpiredReferralRequestExceed72Hours(one[0].Id);
        Assert.Equal((int)BoundStatus.Pending, (await Referrals(act, single))[0].Status);
        var db = act.Get<ApplicationDbContext>();
        db.InOutBounds.Find(one[0].Id).Created_at = DateTime.UtcNow.AddHours(-73);
        await db.SaveChangesAsync();
        await refer.ExpiredReferralRequestExceed72Hours(one[0].Id);
        var expired = (await Referrals(act, single))[0];
        Assert.Equal((int)BoundStatus.Expired, expired.Status);
        Assert.False(expired.Customer.IsReferred);
    }

    [Fact]
    public async Task Reinitiate_RebuildsTheReferralAndMarksTheGroupDone()
    {
        using var scope = factory.Scope();
        var net = await AddNetwork(scope);
        var (group, _) = await Refer(scope, net, 1, net.Entities);

        using var act = factory.Scope();
        var refer = act.Get<IReferService>();
        // Reinitiate rebuilds the request from the group, keeping the path type and the entities
        // in path order. An unknown group gives null.
        var vm = await refer.Reinitiate(group, net.Admin);
        Assert.Equal(1, vm.PathType);
        Assert.Equal(net.Entities, vm.EntitiesIdAddress.Select(x => x.Id));
        Assert.Null(await refer.Reinitiate(Guid.NewGuid(), net.Admin));
        var withProvider = ToEntities(await AddCustomer(scope, net.Admin), 1, net.Entities[0]);
        withProvider.EntitiesIdAddress[0].ServiceProviders = [new() { Id = net.Entities[1] }];
        var (_, providerGroup, _, _) = await scope.Get<IReferService>().Add(withProvider, net.Admin, net.Admin, net.TenantId);
        // The service provider listed under entity 0 is not rebuilt as a separate entry, so only
        // entity 0 remains.
        Assert.Equal(net.Entities[0], Assert.Single((await refer.Reinitiate(providerGroup, net.Admin)).EntitiesIdAddress).Id);

        // Marks every row of the group as reinitiated.
        await refer.MarkDoneReinitiated(group);
        Assert.All(await Referrals(act, group), x => Assert.True(x.IsReinitiate));
    }
}
