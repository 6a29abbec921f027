/*
 * Exercises the entity services through the program's dependency-injection container. Offices
 * (EntityTypes.Entity) get addresses and specialties; service providers are linked to one office
 * address and given specialties there. The helpers go in a fixed order: NewCategory first, then
 * AddOffice, whose addresses AddressId can look up by index, then AddProvider, which links to one
 * of those addresses. The tests cover adding, completing registration, updating, status changes
 * and deletion with their cascades, KPIs that follow nested owners, distance-ordered map and table
 * listings, lists and lookups, and entity locations. Each test makes its own users with new GUID
 * user names, so tests can share the fixture's database.
 */
using System.Text.Json;
using Data.Services.Contract;
using Data.Services.Implementation;
using Data.Utility.Constants;
using Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Models.DB;
using Models.DB.CategoriesSpecialty;
using Models.DB.Users;
using Models.Dto.User;
using Models.VM;

namespace Data.Tests;

/// <summary>Entities, service providers and entity locations, through the program's own wiring.</summary>
public class EntityTests(AppFactory factory) : IClassFixture<AppFactory>
{
    /// <summary>
    /// The reference point. Listings measure distance from it, and offices are placed at small
    /// offsets north of it.
    /// </summary>
    private const decimal Lat = 30.0m, Lng = -97.0m;

    private static async Task<User> NewUser(IServiceScope scope, string firstName, UserStatus status = UserStatus.Active)
    {
        var db = scope.Get<ApplicationDbContext>();
        var user = new User { UserName = Guid.NewGuid().ToString("N"), Email = $"{firstName.ToLower()}@example.com", FirstName = firstName, Status = (int)status };
        db.Users.Add(user);
        await db.SaveChangesAsync();
        return user;
    }

    private static async Task<Category> NewCategory(IServiceScope scope)
    {
        var db = scope.Get<ApplicationDbContext>();
        var category = new Category { Name = "Care", Color = "#123456", Specialties = [new Specialty { Name = "Dental", UserId = "admin" }, new Specialty { Name = "Vision", UserId = "admin" }] };
        db.Categories.Add(category);
        await db.SaveChangesAsync();
        return category;
    }

    /// <summary>
    /// Index is not set here. AddressId finds address 0 and address 1, so Add must number the
    /// addresses in the order given. City, state and county are all 1. Coordinates are written with
    /// decimal.ToString, which follows the current culture.
    /// </summary>
    private static string Addresses(params (decimal lat, decimal lng, int[] specialties)[] addresses) =>
        JsonSerializer.Serialize(addresses.Select((a, i) => new UserAddressVM
        {
            AddressLine1 = $"{i + 1} Main St", City = 1, State = 1, County = 1,
            Latitude = a.lat.ToString(), Longitude = a.lng.ToString(), SpecialtyIds = a.specialties
        }));

    private static async Task<(User user, long id)> AddOffice(IServiceScope scope, string adminId, Category category, string name,
        UserStatus status = UserStatus.Active, params (decimal lat, decimal lng, int[] specialties)[] addresses)
    {
        var user = await NewUser(scope, name, status);
        var vm = new EntityVM { EntityType = (int)EntityTypes.Entity, CategoryId = category.Id, Phone = "555" };
        var id = await scope.Get<IEntityService>().Add(vm, Addresses(addresses), adminId, user.Id, adminId);
        return (user, id);
    }

    /// <summary>
    /// Passes no addresses, since a provider has none of its own. Its single link is one office
    /// address with one specialty, given as a JSON string.
    /// </summary>
    private static async Task<(User user, long id)> AddProvider(IServiceScope scope, string adminId, Category category, string name,
        string entityUserId, long addressId, int specialtyId, UserStatus status = UserStatus.Active)
    {
        var user = await NewUser(scope, name, status);
        var link = JsonSerializer.Serialize(new SPEntityAddressSpecialtyVM { LinkEntityAddressId = addressId, SpecialtyId = [specialtyId] });
        var vm = new EntityVM { EntityType = (int)EntityTypes.ServiceProvider, CategoryId = category.Id, LinkEntityId = entityUserId, LinkEntityAddressSpecialty = [link] };
        var id = await scope.Get<IEntityService>().Add(vm, null, adminId, user.Id, adminId);
        return (user, id);
    }

    /// <summary>
    /// Single throws if the office has no address at that index or more than one.
    /// </summary>
    private static long AddressId(IServiceScope scope, long userEntityId, int index = 0) =>
        scope.Get<ApplicationDbContext>().EntityAddresses.Single(x => x.UserEntityId == userEntityId && x.Index == index).Id;

    [Fact]
    public async Task Add_OfficeAddressesWithSpecialties_ProviderLinkedToAnAddress()
    {
        using var scope = factory.Scope();
        var admin = (await NewUser(scope, "Admin")).Id;
        var category = await NewCategory(scope);
        // Ids are known after NewCategory has saved the category.
        int dental = category.Specialties[0].Id, vision = category.Specialties[1].Id;
        // The office gets two addresses: Dental and Vision at index 0, and Vision alone at index
        // 1.
        var office = await AddOffice(scope, admin, category, "Office", UserStatus.Active, (Lat, Lng, [dental, vision]), (Lat, Lng, [vision]));
        var provider = await AddProvider(scope, admin, category, "Provider", office.user.Id, AddressId(scope, office.id, 1), dental);

        var service = scope.Get<IEntityService>();
        var addresses = await service.GetEntityAddressesNSpecialities(office.id);
        // Sorted before comparing, because the order of the specialties is not fixed.
        Assert.Equal(["Dental", "Vision"], addresses.Single(x => x.Index == 0).Specialties.Order());
        Assert.Equal(["Vision"], addresses.Single(x => x.Index == 1).Specialties);

        var db = scope.Get<ApplicationDbContext>();
        var link = db.SPLinkedEntityAddresses.Include(x => x.SPLinkedEntityAddressSpecialties).ThenInclude(x => x.ServiceProviderSpecialty)
                     .Single(x => x.ServiceProviderId == provider.id);
        // The provider's link points at address 1, the one passed to AddProvider.
        Assert.Equal(AddressId(scope, office.id, 1), link.EntityAddressId);
        Assert.Equal(dental, Assert.Single(link.SPLinkedEntityAddressSpecialties).ServiceProviderSpecialty.SpecialtyId);
        // Trimmed, so that only the office's name text is compared.
        Assert.Equal("Office", (await service.GetLinkedEntityNameForSP(provider.user.Id)).Trim());
        // A provider has no addresses of its own.
        Assert.Empty(await service.GetAllUserAddresses(provider.id));
        // Addresses that can't be read are an error, not an office without addresses.
        await Assert.ThrowsAnyAsync<Exception>(async () => await service.Add(new EntityVM { EntityType = (int)EntityTypes.Entity, CategoryId = category.Id }, "[{", admin, (await NewUser(scope, "Bad")).Id, admin));
    }

    [Fact]
    public async Task Update_UpdateProfile_CompleteEntityRegistration()
    {
        using var scope = factory.Scope();
        var admin = (await NewUser(scope, "Admin")).Id;
        var category = await NewCategory(scope);
        int dental = category.Specialties[0].Id, vision = category.Specialties[1].Id;
        var office = await AddOffice(scope, admin, category, "Office", UserStatus.Active, (Lat, Lng, [dental]), (Lat, Lng, [dental]));
        var service = scope.Get<IEntityService>();
        long keep = AddressId(scope, office.id, 0), drop = AddressId(scope, office.id, 1);
        var provider = await AddProvider(scope, admin, category, "Provider", office.user.Id, drop, dental);

        // CompleteEntityRegistration: the kept address is updated with new specialties, the missing one removed, a new one added.
        var addresses = JsonSerializer.Serialize(new[]
        {
            new UserAddressVM { Id = keep, Index = 0, AddressLine1 = "Changed", City = 2, State = 1, County = 1, Latitude = "31", Longitude = "-98", SpecialtyIds = [vision] },
            new UserAddressVM { Id = 0, Index = 1, AddressLine1 = "New", City = 3, State = 1, County = 1, SpecialtyIds = [dental] },
        });
        // An empty LinkEntityAddressSpecialty, since an office registers addresses and not links.
        var vm = new EntityVM { EntityType = (int)EntityTypes.Entity, CategoryId = category.Id, Phone = "777", LinkEntityAddressSpecialty = [] };
        // Everything is saved on the way, so the closing save reports nothing left to save.
        Assert.Equal((false, office.id), await scope.Get<EntityService>().CompleteEntityRegistration(admin, office.user.Id, vm, addresses));
        // A user id with no entity row gives (false, 0).
        Assert.Equal((false, 0L), await scope.Get<EntityService>().CompleteEntityRegistration(admin, "nobody", vm, addresses));

        using (var read = factory.Scope())
        {
            var rows = await read.Get<IEntityService>().GetEntityAddressesNSpecialities(office.id);
            Assert.DoesNotContain(rows, x => x.Id == drop);
            Assert.False(read.Get<ApplicationDbContext>().SPLinkedEntityAddresses.Any(x => x.ServiceProviderId == provider.id));
            // The kept address now has Vision in place of Dental, and the latitude "31" is stored
            // as 31m.
            Assert.Equal(["Vision"], rows.Single(x => x.Id == keep).Specialties);
            Assert.Equal(31m, rows.Single(x => x.Id == keep).Latitude);
            // The address sent with Id 0 became a new row with its own specialty.
            Assert.Equal(["Dental"], rows.Single(x => x.AddressLine1 == "New").Specialties);
            Assert.Equal("777", read.Get<ApplicationDbContext>().UserEntities.Single(x => x.Id == office.id).Phone);
        }

        using (var write = factory.Scope())
        {
            var update = new EntityVM { Id = office.id, EntityType = (int)EntityTypes.Entity, CategoryId = category.Id, Phone = "888" };
            Assert.Equal((true, office.id), await write.Get<IEntityService>().Update(update, null, admin, office.user.Id));
            Assert.True(await write.Get<IEntityService>().UpdateProfile(new ProfileVM { Latitude = "40.5", Longitude = "-74.25" }, office.user.Id));
            Assert.False(await write.Get<IEntityService>().UpdateProfile(new ProfileVM(), "nobody"));
            // A provider has no addresses to update, so the update returns false.
            Assert.False(await write.Get<IEntityService>().UpdateProfile(new ProfileVM { Latitude = "1", Longitude = "2" }, provider.user.Id));
            // A provider's registration replaces its links with the addresses and specialties given.
            var relink = new EntityVM { EntityType = (int)EntityTypes.ServiceProvider, CategoryId = category.Id, LinkEntityId = office.user.Id,
                LinkEntityAddressSpecialty = [JsonSerializer.Serialize(new SPEntityAddressSpecialtyVM { LinkEntityAddressId = keep, SpecialtyId = [vision] })] };
            // Passes null addresses, since a provider has none.
            Assert.Equal((true, provider.id), await write.Get<EntityService>().CompleteEntityRegistration(admin, provider.user.Id, relink, null));
        }
        using var check = factory.Scope();
        var db = check.Get<ApplicationDbContext>();
        var updated = db.UserEntities.Single(x => x.Id == office.id);
        Assert.Equal(("888", admin), (updated.Phone, updated.CreatedById));
        Assert.Equal(-74.25m, db.EntityAddresses.Single(x => x.UserEntityId == office.id && x.Index == 0).Longitude);
        var link = db.SPLinkedEntityAddresses.Include(x => x.SPLinkedEntityAddressSpecialties).ThenInclude(x => x.ServiceProviderSpecialty).Single(x => x.ServiceProviderId == provider.id);
        Assert.Equal((keep, vision), (link.EntityAddressId, Assert.Single(link.SPLinkedEntityAddressSpecialties).ServiceProviderSpecialty.SpecialtyId));
        // The provider's specialties are rebuilt from the new link: Vision alone.
        Assert.Equal([vision], db.EntitySpecialties.Where(x => x.UserEntityId == provider.id).Select(x => x.SpecialtyId));

        // Registering the office again with no addresses removes its addresses with the links and referrals that rest on them.
        db.InOutBounds.Add(new InOutBound { ReferToAddressId = keep, ReferToId = office.user.Id, Customer = new() { FirstName = "Jane" } });
        await db.SaveChangesAsync();
        // Registering again with "[]" removes every address of the office.
        await check.Get<EntityService>().CompleteEntityRegistration(admin, office.user.Id, vm, "[]");
        Assert.False(db.InOutBounds.Any(x => x.ReferToAddressId == keep));
        Assert.Empty(db.EntitySpecialties.Where(x => x.UserEntityId == provider.id));
    }

    [Fact]
    public async Task Delete_RemovesWhatHangsOnTheEntity_ChangeStatus()
    {
        using var scope = factory.Scope();
        var admin = (await NewUser(scope, "Admin")).Id;
        var category = await NewCategory(scope);
        int dental = category.Specialties[0].Id;
        var office = await AddOffice(scope, admin, category, "Office", UserStatus.Active, (Lat, Lng, [dental]));
        var provider = await AddProvider(scope, admin, category, "Provider", office.user.Id, AddressId(scope, office.id), dental);
        await scope.Get<IEntityLocationService>().Add(Guid.NewGuid(), 1, 1, 1, "Main", office.id, admin);
        var service = scope.Get<IEntityService>();

        // ChangeStatus gives back the type of the entity it changed.
        Assert.Equal(EntityTypes.ServiceProvider, await service.ChangeStatus(provider.user.Id, admin, (int)UserStatus.Inactive));
        // Read with AsNoTracking, so the status comes from the database and not from a tracked
        // copy.
        Assert.Equal((int)UserStatus.Inactive, scope.Get<ApplicationDbContext>().Users.AsNoTracking().Single(x => x.Id == provider.user.Id).Status);

        // Deleting the provider also removes its address links and specialties.
        Assert.Equal(EntityTypes.ServiceProvider, await service.Delete(provider.user.Id, admin));
        var db = scope.Get<ApplicationDbContext>();
        Assert.False(db.SPLinkedEntityAddresses.Any(x => x.ServiceProviderId == provider.id));
        Assert.False(db.EntitySpecialties.Any(x => x.UserEntityId == provider.id));

        Assert.Equal(EntityTypes.Entity, await service.Delete(office.user.Id, admin));
        // No link rows for the admin remain: the provider's row is gone and so is the office's.
        Assert.False(db.UserEntities.Any(x => x.UserId == admin));
        Assert.False(db.EntityAddresses.Any(x => x.UserEntityId == office.id));
        Assert.False(db.EntitySpecialties.Any(x => x.UserEntityId == office.id));
        Assert.False(db.EntityLocations.Any(x => x.UserEntityId == office.id));
        // Deleting again, or changing the status of the deleted office, throws.
        await Assert.ThrowsAsync<Exception>(() => service.Delete(office.user.Id, admin));
        await Assert.ThrowsAsync<Exception>(() => service.ChangeStatus(office.user.Id, admin, 1));
    }

    [Fact]
    public async Task Kpis_CountByStatus_MapKpisFollowNestedOwners()
    {
        using var scope = factory.Scope();
        var admin = (await NewUser(scope, "Admin")).Id;
        var category = await NewCategory(scope);
        int dental = category.Specialties[0].Id;
        var a = await AddOffice(scope, admin, category, "A", UserStatus.Active, (Lat, Lng, [dental]));
        // B and C have no addresses; only their statuses count.
        await AddOffice(scope, admin, category, "B", UserStatus.Pending);
        await AddOffice(scope, admin, category, "C", UserStatus.Inactive);
        await AddProvider(scope, admin, category, "P", a.user.Id, AddressId(scope, a.id), dental);
        // A owns an office of its own; an inactive office's own entities are not followed.
        var nested = await AddOffice(scope, a.user.Id, category, "Nested", UserStatus.Active);
        var locations = scope.Get<IEntityLocationService>();
        await locations.Add(Guid.NewGuid(), 1, 1, 1, "x", a.id, admin);
        await locations.Add(Guid.NewGuid(), 5, 2, 3, "y", nested.id, admin);

        var service = scope.Get<IEntityService>();
        // Counts only offices the admin links to directly: A, B and C, one in each status. Nested
        // is linked through A, and provider P is of another type.
        var kpis = service.GetKPIs((int)EntityTypes.Entity, admin);
        Assert.Equal((1, 1, 1), (kpis.ActiveCount, kpis.PendingCount, kpis.InActiveCount));
        // A range starting tomorrow excludes everything created today.
        Assert.Equal(0, service.GetKPIs((int)EntityTypes.Entity, admin, DateTime.UtcNow.AddDays(1), DateTime.UtcNow.AddDays(2)).ActiveCount);

        var map = await service.GetMapKPIs(admin);
        // The map count follows ownership: A, plus Nested under A, makes 2 active entities. P is
        // the one active provider.
        Assert.Equal((2, 1), (map.ActiveEntities, map.ActiveProviders));
        Assert.Equal((2, 2, 2), (map.TotalStates, map.TotalCounties, map.TotalCities));

        // Nested owning A in turn closes a cycle: each link is followed once.
        scope.Get<ApplicationDbContext>().UserEntities.Add(new UserEntity { UserId = nested.user.Id, EntityId = a.user.Id, CategoryId = category.Id, EntityType = (int)EntityTypes.Entity });
        await scope.Get<ApplicationDbContext>().SaveChangesAsync();
        // Runs on a separate task with a 30-second limit, so that a traversal that never ends
        // fails the test instead of blocking it. The extra link row raises the count to 3.
        Assert.Equal(3, (await Task.Run(() => service.GetMapKPIs(admin)).WaitAsync(TimeSpan.FromSeconds(30))).ActiveEntities);
    }

    [Fact]
    public async Task MapListing_NearestFirst_PagedWithinRadius_Filters()
    {
        using var scope = factory.Scope();
        var admin = (await NewUser(scope, "Admin")).Id;
        var category = await NewCategory(scope);
        int dental = category.Specialties[0].Id, vision = category.Specialties[1].Id;
        // Twelve offices 0.01 to 0.12 degrees north of the point (under 9 miles), added out of order, one 70 miles off.
        var steps = new[] { 7, 2, 11, 5, 12, 1, 9, 3, 10, 6, 4, 8 };
        foreach (var k in steps)
            await AddOffice(scope, admin, category, $"Office{k:00}", UserStatus.Active, (Lat + k / 100m, Lng, [k == 3 ? vision : dental]));
        await AddOffice(scope, admin, category, "Far", UserStatus.Active, (Lat + 1m, Lng, [dental]));
        await AddOffice(scope, admin, category, "Pending", UserStatus.Pending, (Lat, Lng, [dental]));
        using var request = factory.Scope();
        var service = request.Get<IEntityService>();

        // The default search covers all twelve offices but not Far, and it skips the pending
        // office. Results are nearest first, ten to a page.
        var page1 = await service.MapListing(admin, false, null, new MapSearchPage { Latitude = Lat, Longitude = Lng, Page = 1 });
        Assert.Equal(12, page1.Total);
        Assert.Equal(Enumerable.Range(1, 10).Select(k => $"Office{k:00}"), page1.Mappers.Select(x => x.FirstName));
        var page2 = await service.MapListing(admin, false, null, new MapSearchPage { Latitude = Lat, Longitude = Lng, Page = 2 });
        Assert.Equal(["Office11", "Office12"], page2.Mappers.Select(x => x.FirstName));

        // A radius of 2 miles keeps steps 1 and 2 (about 0.69 and 1.38 miles) and drops step 3
        // (about 2.07 miles).
        var near = await service.MapListing(admin, false, null, new MapSearchPage { Latitude = Lat, Longitude = Lng, FilterDistance = 2 });
        Assert.Equal(["Office01", "Office02"], near.Mappers.Select(x => x.FirstName));
        // Widening to 100 miles brings in Far, and the text filter then leaves only Far.
        var wide = await service.MapListing(admin, false, null, new MapSearchPage { Latitude = Lat, Longitude = Lng, FilterDistance = 100, SearchText = "Far" });
        Assert.Equal("Far", Assert.Single(wide.Mappers).FirstName);
        var bySpecialty = await service.MapListing(admin, false, null, new MapSearchPage { Latitude = Lat, Longitude = Lng, Specilaties = $"{vision}" });
        var marker = Assert.Single(bySpecialty.Mappers);
        Assert.Equal("Office03", marker.FirstName);
        // The marker lists the specialty by name.
        Assert.Equal(["Vision"], marker.Categories.EntitySpecialty);
        // No providers exist in this test, so a search by that type finds nothing.
        var none = await service.MapListing(admin, false, null, new MapSearchPage { Latitude = Lat, Longitude = Lng, EntityType = (int)EntityTypes.ServiceProvider });
        Assert.Equal(0, none.Total);
        Assert.Empty(none.Mappers);
    }

    [Fact]
    public async Task TableListing_ByTypeAndStatus_NearestFirst()
    {
        using var scope = factory.Scope();
        var admin = (await NewUser(scope, "Admin")).Id;
        var category = await NewCategory(scope);
        int dental = category.Specialties[0].Id;
        var far = await AddOffice(scope, admin, category, "Far", UserStatus.Active, (Lat + 2m, Lng, [dental]));
        var near = await AddOffice(scope, admin, category, "Near", UserStatus.Active, (Lat + 0.1m, Lng, [dental]));
        await AddOffice(scope, admin, category, "Waiting", UserStatus.Pending, (Lat, Lng, [dental]));
        await AddProvider(scope, admin, category, "Provider", far.user.Id, AddressId(scope, far.id), dental);
        using var request = factory.Scope();
        var service = request.Get<IEntityService>();

        // Near, 0.1 degree away (about 7 miles), comes before Far, 2 degrees away (about 138
        // miles). Pending Waiting is excluded by the Active status.
        var offices = await service.TableListing(admin, "UTC", false, null, new SearchPage { Latitude = Lat, Longitude = Lng }, (int)EntityTypes.Entity, UserStatus.Active);
        Assert.Equal(2, offices.Total);
        Assert.Equal(["Near", "Far"], offices.Results.Cast<UserEntityBasicDetails>().Select(x => x.FirstName));
        Assert.EndsWith("/survey/", offices.SurveyLink);

        // Without a status argument, only the pending office comes back.
        var pending = await service.TableListing(admin, "UTC", false, null, new SearchPage(), (int)EntityTypes.Entity);
        Assert.Equal("Waiting", Assert.Single(pending.Results.Cast<UserEntityBasicDetails>()).FirstName);

        // "prov" matches "Provider", so the search ignores case. The provider row carries its
        // linked office's name and that address's latitude.
        var providers = await service.TableListing(admin, "UTC", false, null, new SearchPage { Latitude = Lat, Longitude = Lng, SearchText = "prov" }, (int)EntityTypes.ServiceProvider, UserStatus.Active);
        var row = Assert.Single(providers.Results.Cast<UserEntityBasicDetails>());
        Assert.Equal("Far", row.ServiceProviderEntity);
        Assert.Equal(Lat + 2m, row.Latitude);

        // Page 2 of two offices has no rows, and the expected Total for it is 0.
        var page2 = await service.TableListing(admin, "UTC", false, null, new SearchPage { Page = 2 }, (int)EntityTypes.Entity, UserStatus.Active);
        Assert.Empty(page2.Results);
        Assert.Equal(0, page2.Total);
    }

    [Fact]
    public async Task EntityList_SearchStatusOrderAndPaging()
    {
        using var scope = factory.Scope();
        var admin = (await NewUser(scope, "Admin")).Id;
        var category = await NewCategory(scope);
        int dental = category.Specialties[0].Id;
        var office = await AddOffice(scope, admin, category, "Zeta", UserStatus.Active, (Lat, Lng, [dental]));
        await AddOffice(scope, admin, category, "Alpha", UserStatus.Pending, (Lat, Lng, [dental]));
        await AddOffice(scope, admin, category, "Beta", UserStatus.Deleted);
        await AddProvider(scope, admin, category, "Provider", office.user.Id, AddressId(scope, office.id), dental);
        var service = scope.Get<EntityService>();

        // Beta is Deleted and is not counted. With one row per page, the two offices make two
        // pages.
        var all = await service.EntityList(admin, (int)EntityTypes.Entity, null, null, new SearchPage { PageSize = 1 }, "UTC", false);
        Assert.Equal((2, 2, true), (all.TotalCount, all.TotalPages, all.HasNext));
        var first = Assert.Single((List<UserEntityBasicDetails>)all.Data);
        Assert.Equal("Zeta", first.FirstName); // active before pending
        Assert.Equal(["Provider"], first.EntityServiceProviders);

        // SearchType.Business makes the search term match the business name.
        var byName = await service.EntityList(admin, (int)EntityTypes.Entity, null, null, new SearchPage { SearchTerm = "Alp", FilterBy = (int)SearchType.Business }, "UTC", false);
        Assert.Equal("Alpha", Assert.Single((List<UserEntityBasicDetails>)byName.Data).FirstName);

        var providers = await service.EntityList(admin, (int)EntityTypes.ServiceProvider, (int)UserStatus.Active, null, new SearchPage(), "UTC", false);
        var provider = Assert.Single((List<UserEntityBasicDetails>)providers.Data);
        Assert.Equal("Zeta", provider.ServiceProviderEntity);
        // The provider row lists the office address it is linked to.
        Assert.Equal(AddressId(scope, office.id), Assert.Single(provider.LinkEntityAddressesIds).LinkEntityAddressId);
    }

    [Fact]
    public async Task EntitySPMap_FollowsNestedOwners_ProvidersUnderTheirEntity()
    {
        using var scope = factory.Scope();
        var admin = (await NewUser(scope, "Admin")).Id;
        var category = await NewCategory(scope);
        int dental = category.Specialties[0].Id;
        var a = await AddOffice(scope, admin, category, "Alpha", UserStatus.Active, (Lat, Lng, [dental]));
        // Beta is owned by Alpha's user, not by the admin.
        var b = await AddOffice(scope, a.user.Id, category, "Beta", UserStatus.Active, (Lat, Lng, [dental]));
        // Gamma is pending, so it is missing from the total of 2.
        await AddOffice(scope, admin, category, "Gamma", UserStatus.Pending, (Lat, Lng, [dental]));
        await AddProvider(scope, admin, category, "ProvA", a.user.Id, AddressId(scope, a.id), dental);
        await AddProvider(scope, admin, category, "ProvB", b.user.Id, AddressId(scope, b.id), dental);

        // Beta appears through Alpha's ownership. Each provider is listed under its own entity,
        // not as a row of its own.
        var result = await scope.Get<EntityService>().Get_Entity_SPByLinkedEntityIdForMap(admin, null, false, new MapSearchPage());
        var rows = Assert.IsType<List<Entity_SPMapDetails>>(result.Data);
        Assert.Equal(2, result.TotalCount);
        Assert.Equal(["Alpha", "Beta"], rows.Select(x => x.FirstName).Order());
        var alpha = rows.Single(x => x.FirstName == "Alpha");
        Assert.Equal("ProvA", Assert.Single(alpha.ServicesProviders).FirstName);
        Assert.Equal(AddressId(scope, a.id), Assert.Single(alpha.ServicesProviders[0].EntityAddresses).Id);
        var address = Assert.Single(alpha.EntityAddresses);
        // Ids 1 for state, county and city resolve to these names.
        Assert.Equal(("Texas", "Travis", "Austin"), (address.StateName, address.CountyName, address.CityName));
        Assert.Equal(["Dental"], address.Specialties);

        // Passing Alpha's user id with true leaves only the entities under Alpha, which here is
        // Beta alone.
        var filtered = await scope.Get<EntityService>().Get_Entity_SPByLinkedEntityIdForMap(admin, a.user.Id, true, new MapSearchPage());
        Assert.Equal("Beta", Assert.Single((List<Entity_SPMapDetails>)filtered.Data).FirstName);
    }

    [Fact]
    public async Task Details_And_LookUps()
    {
        using var scope = factory.Scope();
        var admin = (await NewUser(scope, "Admin")).Id;
        var category = await NewCategory(scope);
        int dental = category.Specialties[0].Id;
        var office = await AddOffice(scope, admin, category, "Office", UserStatus.Active, (Lat, Lng, [dental]));
        var provider = await AddProvider(scope, admin, category, "Provider", office.user.Id, AddressId(scope, office.id), dental);
        var service = scope.Get<IEntityService>();

        // Gathers the office's name, coordinates, addresses, category and specialties in one
        // result.
        var details = await service.GetAllDetailsByEntityId(office.user.Id, admin);
        Assert.Equal(("Office", Lat, 1), (details.FirstName, details.Latitude, details.EntityAddresses.Count));
        Assert.Equal("Care", details.Categories.Name);
        Assert.Equal(dental, Assert.Single(details.EntitySpecialties).SpecialtyId);
        // With no image stored, the profile image is an avatar address built from the first name.
        Assert.StartsWith("https://ui-avatars.com/api/?name=Office", details.ProfileImage);
        // The provider's details count its one linked entity.
        Assert.Equal(1, (await service.GetAllDetailsByEntityId(provider.user.Id, admin)).LinkEntitiesCount);
        Assert.Null(await service.GetAllDetailsByEntityId("nobody", admin));

        Assert.Equal("Office", (await service.GetEntityBasicDetailsById(office.user.Id)).FirstName);
        Assert.Equal(office.id, (await service.GetEntityBasicDetailsById(office.user.Id, admin)).Id);
        // Given an owner, the lookup returns null for an office that owner doesn't hold.
        Assert.Null(await service.GetEntityBasicDetailsById(office.user.Id, "other"));
        Assert.Equal([provider.user.Id], (await service.GetEntitiesByIds([provider.user.Id])).Select(x => x.EntityId));
        // Both ids are sorted, since the query order is not fixed. The admin owns both the office
        // and the provider.
        Assert.Equal(new[] { office.user.Id, provider.user.Id }.Order(), (await service.GetEntitiesIdsByOwnerIds(admin)).Order());
        Assert.Equal(2, (await service.GetEntitiesByOwnerIds(admin)).Length);
        Assert.Equal(office.id, service.GetUserEntityId(office.user.Id, admin));
        Assert.Null(service.GetUserEntityId(office.user.Id, "other"));
        // Without an owner argument, the link row is found by the entity's user id alone.
        Assert.Equal(provider.id, service.GetUserEntityId(provider.user.Id));
        Assert.Equal(office.user.Id, service.GetUserEntityIdById((int)office.id));
        // The address returned is the owning admin's, not the office user's.
        Assert.Equal("admin@example.com", service.GetUserEntityEmailById((int)office.id));
        Assert.True(service.IsExistEntity(office.user.Id, admin));
        Assert.Equal(2, service.Count(admin));
        // The colour comes from the office's category.
        Assert.Equal("#123456", await service.GetColorCodeForEntity(office.user.Id));
    }

    [Fact]
    public async Task DropDowns_EntitiesOrProviders_ProvidersOfOneEntity()
    {
        using var scope = factory.Scope();
        var admin = (await NewUser(scope, "Admin")).Id;
        var category = await NewCategory(scope);
        int dental = category.Specialties[0].Id;
        var one = await AddOffice(scope, admin, category, "One", UserStatus.Active, (Lat, Lng, [dental]));
        var two = await AddOffice(scope, admin, category, "Two", UserStatus.Active, (Lat, Lng, [dental]));
        await AddProvider(scope, admin, category, "P1", one.user.Id, AddressId(scope, one.id), dental);
        await AddProvider(scope, admin, category, "P2", two.user.Id, AddressId(scope, two.id), dental);
        await AddProvider(scope, admin, category, "Gone", one.user.Id, AddressId(scope, one.id), dental, UserStatus.Deleted);
        var service = scope.Get<IEntityService>();

        // True lists offices and false lists providers. The deleted provider Gone is left out of
        // both lists.
        Assert.Equal(["One", "Two"], service.GetAllForDDL(admin, true).Select(x => x.Name));
        Assert.Equal(["P1", "P2"], service.GetAllForDDL(admin, false).Select(x => x.Name));
        // Only the office's own providers are listed, and deleted ones are left out.
        var sp = Assert.Single(service.GetSPDDLForEntity(admin, one.user.Id));
        Assert.Equal("P1", sp.Name);
    }

    [Fact]
    public async Task EntityLocations_AddUpdateListKpis()
    {
        using var scope = factory.Scope();
        var admin = (await NewUser(scope, "Admin")).Id;
        var tenant = Guid.NewGuid();
        var category = await NewCategory(scope);
        int dental = category.Specialties[0].Id;
        var office = await AddOffice(scope, admin, category, "Office", UserStatus.Active, (Lat, Lng, [dental]));
        var locations = scope.Get<IEntityLocationService>();

        // Add gives back the new location's id, which is positive.
        Assert.True(await locations.Add(tenant, 1, 1, 1, "Main", office.id, admin) > 0);
        Assert.True(await locations.Update(9, 2, 4, "Moved", office.id));
        Assert.False(await locations.Update(1, 1, 1, "x", -1));
        var row = scope.Get<ApplicationDbContext>().EntityLocations.Single(x => x.UserEntityId == office.id);
        Assert.Equal((9, 2, 4, "Moved"), (row.City, row.State, row.County, row.Location));

        // The list shows the entities' addresses; city names come from wwwroot/us countries.json (city 1 is Austin).
        var byCity = await locations.GetAll(admin, new SearchPage { SearchTerm = "aus", FilterBy = (int)FilterLocationBy.City }, "UTC");
        // The listing shows the office's address line, not the location text "Moved".
        Assert.Equal("1 Main St", Assert.Single((List<UserEntityLocationDto>)byCity.Data).Location);
        var noCity = await locations.GetAll(admin, new SearchPage { SearchTerm = "houston", FilterBy = (int)FilterLocationBy.City }, "UTC");
        Assert.Empty((List<UserEntityLocationDto>)noCity.Data);

        var db = scope.Get<ApplicationDbContext>();
        // A referral with this tenant, pointed at the office, makes the office's address the top
        // location in the tenant's KPIs.
        db.InOutBounds.Add(new Models.DB.InOutBound { TenantId = tenant, ReferToId = office.user.Id, Customer = new Models.DB.Clients.Customer { FirstName = "Cy" } });
        await db.SaveChangesAsync();
        var kpis = await locations.GetKPIs(tenant, admin);
        Assert.Equal(("1 Main St", 1, 1), (kpis.TopLocation, kpis.TotalCities, kpis.TotalStates));
    }
}
