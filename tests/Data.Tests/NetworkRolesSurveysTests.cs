/*
 * Integration tests that run the category, specialty, location, organization, role, team and
 * survey services through a shared AppFactory and check what each one stores, lists, filters and
 * refuses. Each test makes its own users through UserManager and its own new tenant Guid, so rows
 * left by other tests in the shared fixture fall outside its tenant and user filters. Writes go
 * through one DI scope. Most assertions then read through a second scope, so the reads come from
 * services other than those that did the writes. Survey tests build encrypted tokens the way the
 * program's links carry them and pass them to the service methods that take tokens.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Data.Services.Contract;
using Database;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Models.DB;
using Models.DB.CategoriesSpecialty;
using Models.DB.Clients;
using Models.DB.Roles;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.Roles;
using Models.Dto.Surveys;
using Models.Dto.User;
using Models.VM;

namespace Data.Tests;

/// <summary>
/// xUnit creates one AppFactory for the class and shares it across every test, so database rows
/// build up from test to test and each test queries by ids it created itself.
/// </summary>
public class NetworkRolesSurveysTests(AppFactory factory) : IClassFixture<AppFactory>
{
    private static async Task<User> AddUser(IServiceScope scope, string first = "Ann", string last = "Lee", string parentId = null,
        Guid? tenantId = null, int status = 1, string email = null)
    {
        var user = new User { UserName = Guid.NewGuid().ToString("N"), FirstName = first, LastName = last, ParentId = parentId,
            TenantId = tenantId, Status = status, Email = email ?? $"{first}.{last}@example.com".ToLower() };
        Assert.True((await scope.Get<UserManager<User>>().CreateAsync(user)).Succeeded);
        return user;
    }

    /// <summary>
    /// Creates a second user to act as the entity and links it to adminId under a category with a
    /// UserEntity row. The row is saved at once, so its generated Id is set when it is returned.
    /// The status goes on the entity user, not on the link; the location test passes 5 to get an
    /// entity that is not counted.
    /// </summary>
    private static async Task<UserEntity> AddEntity(IServiceScope scope, string adminId, int categoryId, int status = 1)
    {
        var entityUser = await AddUser(scope, "Office", "One", status: status);
        var db = scope.Get<ApplicationDbContext>();
        var entity = new UserEntity { UserId = adminId, EntityId = entityUser.Id, CategoryId = categoryId };
        db.UserEntities.Add(entity);
        await db.SaveChangesAsync();
        return entity;
    }

    /// <summary>A survey token as the program's links carry it: AES-CBC under SHA-256 of the configured key, IV first, Base64, URL-escaped.</summary>
    private string MakeToken(object data)
    {
        // Aes.Create picks a new random IV each time, so two tokens for the same data differ, and
        // both still decrypt because the IV travels in front of the ciphertext.
        using var aes = Aes.Create();
        // SHA-256 always gives 32 bytes, so the cipher runs as AES-256 whatever the length of the
        // configured key text.
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(factory.Services.GetRequiredService<IConfiguration>()["Encryption:Key"] ?? ""));
        // EncryptCbc pads with PKCS7 by default, and the plaintext is the JSON of whatever object
        // is passed, here a CustomerSurveyTokenVM.
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(data)), aes.IV);
        // Escaping turns the Base64 '+', '/' and '=' into percent codes, so the token can travel
        // in a URL.
        return Uri.EscapeDataString(Convert.ToBase64String([.. aes.IV, .. cipher]));
    }

    [Fact]
    public async Task Categories_AddGetUpdateAndDeleteWithSpecialties()
    {
        using var scope = factory.Scope();
        var admin = await AddUser(scope);
        var tenantId = Guid.NewGuid();
        var categories = scope.Get<ICategoryService>();
        var id = await categories.Add(new CategoryDto { Name = "Dental", Color = "#fff" }, tenantId, admin.Id);
        await scope.Get<ISpecialtyService>().AddRange([new SpecialtyVM { Name = "Ortho" }, new SpecialtyVM { Name = "" }], id, admin.Id);
        var db = scope.Get<ApplicationDbContext>();
        // The colour row is added straight to the context with no tenant set; GetAllColors below
        // is expected to return just this row.
        db.CategoryColors.Add(new CategoryColor { Color = "#123456" });
        await db.SaveChangesAsync();

        // Update succeeds for the owning tenant. Under another tenant it returns false and the
        // name stays "Dentistry", as read back below.
        Assert.True(await categories.Update(new CategoryDto { Id = id, Name = "Dentistry" }, tenantId));
        Assert.False(await categories.Update(new CategoryDto { Id = id, Name = "X" }, Guid.NewGuid()));
        // A separate scope reads back what the first scope saved.
        using (var read = factory.Scope())
        {
            var service = read.Get<ICategoryService>();
            var category = await service.Get(id, tenantId);
            Assert.Equal("Dentistry", category.Name);
            // The update DTO had no Color, and the category is expected to read back with an empty
            // Color in place of the "#fff" it was added with.
            Assert.Equal("", category.Color);
            Assert.Equal("Ortho", Assert.Single(category.Specialties).Name);
            // Name lookup is expected to ignore case: "DENTISTRY" finds "Dentistry".
            Assert.Equal(id, (await service.GetByName(tenantId, "DENTISTRY")).Id);
            Assert.Single(await service.GetAll(tenantId));
            Assert.Equal("Ortho", Assert.Single(Assert.Single(await service.GetAllVM(tenantId)).Specialties).Name);
            var color = Assert.Single(await service.GetAllColors());
            Assert.Equal("#123456", (await service.GetColorById(color.Id)).Color);
            Assert.Equal("Dentistry", await service.GetCategoryToAllAssociatedEntities(id));
            await service.GetSpecialtiesToAllAssociatedEntities([category.Specialties[0].Id]);
        }

        using (var delete = factory.Scope())
        {
            // A foreign tenant gets false, and the category must remain for the delete on the next
            // line to succeed.
            Assert.False(await delete.Get<ICategoryService>().Delete(id, Guid.NewGuid()));
            Assert.True(await delete.Get<ICategoryService>().Delete(id, tenantId));
            // Deleting a category also removes its specialties.
            Assert.Empty(delete.Get<ApplicationDbContext>().Specialties.Where(x => x.CategoryId == id));
        }
    }

    [Fact]
    public async Task Categories_DuplicateNameRefusedExceptItself()
    {
        using var scope = factory.Scope();
        var admin = await AddUser(scope);
        var tenantId = Guid.NewGuid();
        var categories = scope.Get<ICategoryService>();
        var id = await categories.Add(new CategoryDto { Name = "Vision" }, tenantId, admin.Id);

        // CheckDuplicate is synchronous and throws a plain Exception when a name in the same
        // tenant matches regardless of case.
        Assert.Equal("Category name already exist", Assert.Throws<Exception>(() => categories.CheckDuplicate(tenantId, "vision")).Message);
        // Passing the category's own id excludes it, so saving a category under its current name
        // passes.
        categories.CheckDuplicate(tenantId, "Vision", id);
        // The same name under another tenant passes, since the check is per tenant.
        categories.CheckDuplicate(Guid.NewGuid(), "Vision");
    }

    [Fact]
    public async Task Categories_PagedListFiltersByNameSpecialtyAndManager()
    {
        using var scope = factory.Scope();
        var ann = await AddUser(scope, "Ann", "Smith");
        var bob = await AddUser(scope, "Bob", "Jones");
        var tenantId = Guid.NewGuid();
        var categories = scope.Get<ICategoryService>();
        // Each category is added by a different user so that the ManagedBy filter can tell them
        // apart.
        var first = await categories.Add(new CategoryDto { Name = "Cardiology" }, tenantId, ann.Id);
        var second = await categories.Add(new CategoryDto { Name = "Neurology" }, tenantId, bob.Id);
        await scope.Get<ISpecialtyService>().AddRange([new SpecialtyVM { Name = "Stroke" }, new SpecialtyVM { Name = "Epilepsy" }], second, bob.Id);

        using var read = factory.Scope();
        // Local helper that runs the paged GetAll with a search term and filter kind, then casts
        // the page's Data to a category list.
        async Task<List<CategoryDto>> List(SearchFilter filter, string term) => (List<CategoryDto>)(await read.Get<ICategoryService>()
            .GetAll(tenantId, new SearchPage { SearchTerm = term, FilterBy = (int)filter }, "Europe/Paris")).Data;

        // The name filter matches a substring regardless of case: "cardio" finds "Cardiology".
        Assert.Equal(first, Assert.Single(await List(SearchFilter.CategoryName, "cardio")).Id);
        // Filtering by a specialty name returns the whole category. Both its specialties come
        // back, not just "Epilepsy", numbered from 1 in Index.
        var neuro = Assert.Single(await List(SearchFilter.SpecialityName, "epil"));
        Assert.Equal([1, 2], neuro.Specialties.Select(x => x.Index));
        // ManagedBy matches the name of the user who added the category, so "jones" finds Bob
        // Jones's Neurology.
        Assert.Equal(second, Assert.Single(await List(SearchFilter.ManagedBy, "jones")).Id);
        // Two categories at one per page: page 2 is the last page, so HasNext is false and
        // HasPrevious is true. Its single row is the first-added Cardiology, which puts the later
        // Neurology on page one.
        var page = await read.Get<ICategoryService>().GetAll(tenantId, new SearchPage { PageSize = 1, CurrentPage = 2 }, "UTC");
        Assert.Equal((2, 2, false, true), (page.TotalCount, page.TotalPages, page.HasNext, page.HasPrevious));
        Assert.Equal(first, Assert.Single((List<CategoryDto>)page.Data).Id);
    }

    [Fact]
    public async Task Categories_KPIsAndAssociatedEntitiesBlockDeleting()
    {
        using var scope = factory.Scope();
        var admin = await AddUser(scope);
        var tenantId = Guid.NewGuid();
        var categories = scope.Get<ICategoryService>();
        var busy = await categories.Add(new CategoryDto { Name = "Busy" }, tenantId, admin.Id);
        var quiet = await categories.Add(new CategoryDto { Name = "Quiet" }, tenantId, admin.Id);
        await scope.Get<ISpecialtyService>().AddRange([new SpecialtyVM { Name = "Rehab" }], busy, admin.Id);
        var e1 = await AddEntity(scope, admin.Id, busy);
        await AddEntity(scope, admin.Id, busy);
        // e3 is the only entity filed under Quiet; Busy has e1 and one more.
        var e3 = await AddEntity(scope, admin.Id, quiet);
        var db = scope.Get<ApplicationDbContext>();
        var specialtyId = db.Specialties.Single(x => x.CategoryId == busy).Id;
        db.EntitySpecialties.Add(new EntitySpecialty { UserEntityId = e1.Id, SpecialtyId = specialtyId });
        var customer = new Customer { FirstName = "Cy" }; // a referral always has its customer
        // Two referrals go to e3's entity user (Quiet) and one goes to e1's (Busy).
        db.InOutBounds.AddRange(new InOutBound { ReferById = admin.Id, ReferToId = e3.EntityId, Customer = customer },
            new InOutBound { ReferById = admin.Id, ReferToId = e3.EntityId, Customer = customer }, new InOutBound { ReferById = admin.Id, ReferToId = e1.EntityId, Customer = customer });
        await db.SaveChangesAsync();

        using var read = factory.Scope();
        var service = read.Get<ICategoryService>();
        var kpis = await service.GetKPIs(admin.Id, admin.Id);
        // By referrals Quiet leads two to one. By entities in the network Busy leads two to one.
        Assert.Equal(("Quiet", "Busy"), (kpis.TopCategoryByReferral, kpis.TopCategoryInNetwork));
        // The window from three days ago to two days ago holds none of the rows just made, so both
        // leaders come back as empty strings rather than null.
        var none = await service.GetKPIs(admin.Id, admin.Id, DateTime.UtcNow.AddDays(-3), DateTime.UtcNow.AddDays(-2));
        Assert.Equal(("", ""), (none.TopCategoryByReferral, none.TopCategoryInNetwork));
        // Busy has two entities, and that count appears in the message that refuses the delete.
        Assert.Contains("associated with 2 entities", (await Assert.ThrowsAsync<Exception>(() => service.GetCategoryToAllAssociatedEntities(busy))).Message);
        // An unknown id throws "Category not found" rather than returning nothing.
        Assert.Equal("Category not found", (await Assert.ThrowsAsync<Exception>(() => service.GetCategoryToAllAssociatedEntities(-1))).Message);
        // Rehab is linked to e1 through EntitySpecialty, so the check throws and names the
        // specialty in the message.
        Assert.Contains("Rehab is associated", (await Assert.ThrowsAsync<Exception>(() => service.GetSpecialtiesToAllAssociatedEntities([specialtyId]))).Message);
    }

    [Fact]
    public async Task Specialties_AddUpdateDeleteAndDeleteAll()
    {
        using var scope = factory.Scope();
        var admin = await AddUser(scope);
        var tenantId = Guid.NewGuid();
        var categoryId = await scope.Get<ICategoryService>().Add(new CategoryDto { Name = "Physio" }, tenantId, admin.Id);
        var specialties = scope.Get<ISpecialtyService>();
        Assert.True(await specialties.AddRange([new SpecialtyVM { Name = "Sports" }, new SpecialtyVM { Name = "Back" }], categoryId, admin.Id));
        var added = await specialties.GetAllByCategoryId(categoryId, admin.Id);

        // UpdateRange matches each row by its Id and renames it.
        Assert.True(await specialties.UpdateRange([new SpecialtyVM { Id = added[0].Id, Name = "Sport" }, new SpecialtyVM { Id = added[1].Id, Name = "Spine" }], categoryId, admin.Id));
        Assert.Equal(["Sport", "Spine"], (await specialties.GetAllByCategoryId(categoryId, admin.Id)).Select(x => x.Name));
        // A different user id sees none of the specialties, even for the same category.
        Assert.Empty(await specialties.GetAllByCategoryId(categoryId, "someone else"));
        Assert.True(await specialties.Delete(added[0].Id, categoryId, admin.Id));
        // Deleting an id that is already gone returns false rather than throwing.
        Assert.False(await specialties.Delete(added[0].Id, categoryId, admin.Id));

        using var other = factory.Scope();
        // DeleteAll is checked against the tenant, while Delete above is checked against the user
        // id.
        Assert.False(await other.Get<ISpecialtyService>().DeleteAll(categoryId, Guid.NewGuid()));
        Assert.True(await other.Get<ISpecialtyService>().DeleteAll(categoryId, tenantId));
        Assert.Empty(await other.Get<ISpecialtyService>().GetAllByCategoryId(categoryId, admin.Id));
    }

    [Fact]
    public async Task Locations_AddUpdateListDuplicateAndDelete()
    {
        using var scope = factory.Scope();
        var admin = await AddUser(scope);
        var locations = scope.Get<ILocationService>();
        // The VM overload takes the coordinates as strings and stores them as decimals, so "40.5"
        // becomes 40.5m and "-73.25" becomes -73.25m.
        var id = await locations.Add(new LocationVM { Title = "North", Latitude = "40.5", Longitude = "-73.25" }, admin.Id, admin.Id);
        // The DTO overload takes decimals directly and only one user id.
        var other = await locations.Add(new LocationDto { Title = "South", Latitude = 1.5m }, admin.Id);

        // GetByName returns the stored title for a lookup that ignores case.
        Assert.Equal("North", await locations.GetByName("north", admin.Id));
        // IsExist is expected to give false for "NORTH" with the South location's id and true for
        // "North" with North's own id.
        Assert.False(await locations.IsExist("NORTH", other, admin.Id));
        Assert.True(await locations.IsExist("North", id, admin.Id));
        Assert.True(await locations.Update(id, new LocationVM { Title = "Uptown", Latitude = "bad", Longitude = "1" }, admin.Id));
        Assert.True(await locations.Update(new LocationDto { Id = other, Title = "Downtown", Longitude = 2m }, admin.Id));

        using var read = factory.Scope();
        var service = read.Get<ILocationService>();
        var uptown = await service.Get(id, admin.Id);
        Assert.Equal(("Uptown", 40.5m, -73.25m), (uptown.Title, uptown.Latitude, uptown.Longitude));
        // Details looks up by id alone, with no user id.
        Assert.Equal(2m, (await service.Details(other)).Longitude);
        Assert.Equal(2, (await service.GetAll(admin.Id)).Count);
        // FilterBy 1 with "down" matches the "Downtown" title and not "Uptown".
        var page = await service.GetAll(admin.Id, new SearchPage { SearchTerm = "down", FilterBy = 1 });
        Assert.Equal(other, Assert.Single((List<LocationDto>)page.Data).Id);
        Assert.True(await service.Delete(id, admin.Id));
        // Delete marks the location with Status 2, and the row can still be read.
        Assert.Equal(2, (await service.Get(id, admin.Id)).Status);
    }

    [Fact]
    public async Task Locations_AnActiveEntityBlocksDeleting()
    {
        using var scope = factory.Scope();
        var admin = await AddUser(scope);
        var categoryId = await scope.Get<ICategoryService>().Add(new CategoryDto { Name = "Any" }, Guid.NewGuid(), admin.Id);
        var locations = scope.Get<ILocationService>();
        var location = await locations.Add(new LocationDto { Title = "Here" }, admin.Id);
        var organizations = scope.Get<IOrganizationService>();
        await organizations.Add(new OrganizationVM { LocationId = location }, admin.Id, (await AddEntity(scope, admin.Id, categoryId)).EntityId);
        await organizations.Add(new OrganizationVM { LocationId = location }, admin.Id, (await AddEntity(scope, admin.Id, categoryId, status: 5)).EntityId);
        var message = (await Assert.ThrowsAsync<Exception>(() => locations.GetLocationToAllAssociatedEntities(location))).Message;
        Assert.Contains("associated with 1 entities", message);
        // A location with no organizations passes the check without throwing.
        await locations.GetLocationToAllAssociatedEntities(await locations.Add(new LocationDto { Title = "Empty" }, admin.Id));
    }

    [Fact]
    public async Task Organizations_AddUpdateListAndDelete()
    {
        using var scope = factory.Scope();
        var admin = await AddUser(scope);
        var organizations = scope.Get<IOrganizationService>();
        // The VM overload is keyed by the entity id string "entity-1", which need not be a saved
        // user here.
        var id = await organizations.Add(new OrganizationVM { AddressLine1 = "1 Main St", CategoryId = 3, Rating = 4, Phone = "555" }, admin.Id, "entity-1");
        // The VM update finds the organization by entity id, not by an id in the VM, and returns
        // that organization's id.
        Assert.Equal(id, await organizations.Update(new OrganizationVM { AddressLine1 = "2 Main St", Rating = 5 }, admin.Id, "entity-1"));
        // No organization exists for "entity-2", so the update returns null.
        Assert.Null(await organizations.Update(new OrganizationVM(), admin.Id, "entity-2"));
        // The DTO overload keeps the NetworkId it is given.
        var second = await organizations.Add(new OrganizationDto { AddressLine1 = "Side St", NetworkId = "ERPzzzzz" }, admin.Id);
        Assert.True(await organizations.Update(new OrganizationDto { Id = second, AddressLine1 = "Back St", NetworkId = "ERPzzzzz" }, admin.Id));

        using var read = factory.Scope();
        var service = read.Get<IOrganizationService>();
        var first = await service.Get(id, admin.Id);
        Assert.Equal(("2 Main St", 5, "entity-1"), (first.AddressLine1, first.Rating, first.OrganizationEntityId));
        // An organization added without a NetworkId gets a generated one: "ERP" followed by five
        // letters or digits.
        Assert.Matches("^ERP[A-Za-z0-9]{5}$", first.NetworkId);
        Assert.Equal("Back St", (await service.Details(second)).AddressLine1);
        Assert.Equal(2, (await service.GetAll(admin.Id)).Count);
        // The search term is matched against NetworkId regardless of case, so "erpzz" finds
        // "ERPzzzzz".
        var page = await service.GetAll(admin.Id, new SearchPage { SearchTerm = "erpzz" });
        Assert.Equal(second, Assert.Single((List<OrganizationDto>)page.Data).Id);
        Assert.True(await service.Delete(second, admin.Id));
    }

    [Fact]
    public async Task Roles_AddListSearchUpdateAndDelete()
    {
        using var scope = factory.Scope();
        var admin = await AddUser(scope);
        var roles = scope.Get<IRoleService>();
        // Each RoleAccess entry holds an access id and per-action flags; the ids are passed as
        // they stand.
        Assert.True(await roles.AddRole(new RoleVM { Name = "Manager", RoleAccess = [new RoleAccessDto { Id = 8, IsView = true }] }, admin.Id));
        Assert.True(await roles.AddRole(new RoleVM { Name = "Clerk", RoleAccess = [new RoleAccessDto { Id = 3, IsCreate = true }] }, admin.Id));
        // IsExist is synchronous, ignores case and only looks at roles made by the given user.
        Assert.True(roles.IsExist("manager", admin.Id));
        Assert.False(roles.IsExist("manager", "someone else"));
        var manager = (await roles.GetAll(admin.Id)).Single(x => x.Name == "Manager");

        using (var read = factory.Scope())
        {
            var service = read.Get<IRoleService>();
            RoleDto Single(SearchPage page) => Assert.Single((List<RoleDto>)page.Data);
            // "team" is in neither role name, yet Manager is expected to match, so the search
            // matches on more than the role name.
            Assert.Equal("Manager", Single(await service.GetAll(admin.Id, new SearchPage { SearchTerm = "team" }, "UTC")).Name);
            var clerk = Single(await service.GetAll(admin.Id, new SearchPage { SearchTerm = "clerk" }, "UTC"));
            // The returned access keeps its flags as given: IsCreate set and IsView clear.
            Assert.True(Assert.Single(clerk.RoleAccesses) is { Id: 3, IsCreate: true, IsView: false });
            // The stored role name only begins with "Manager". GetByName on that stored name hands
            // back the display name "Manager".
            var named = await service.GetRoleNameById(manager.Id, admin.Id);
            Assert.StartsWith("Manager", named.Name);
            Assert.Equal("Manager", (await service.GetByName(named.Name)).Name);
            // An unknown user gets null rather than an empty list.
            Assert.Null(await service.GetAll("someone else"));
        }

        Assert.True(await roles.UpdateRole(new RoleVM { Id = manager.Id, Name = "Lead", RoleAccess = [new RoleAccessDto { Id = 9, IsDelete = true }] }, admin.Id));
        // Another user's update returns false and changes nothing.
        Assert.False(await roles.UpdateRole(new RoleVM { Id = manager.Id, Name = "Lead" }, "someone else"));
        using (var read = factory.Scope())
        {
            var lead = await read.Get<IRoleService>().GetByName((await read.Get<IRoleService>().GetRoleNameById(manager.Id, admin.Id)).Name);
            Assert.Equal("Lead", lead.Name);
            Assert.Equal(9, Assert.Single(lead.RoleAccesses).Id);
            Assert.False(await read.Get<IRoleService>().DeleteRole(manager.Id, "someone else"));
            Assert.True(await read.Get<IRoleService>().DeleteRole(manager.Id, admin.Id));
            // Deleting a role also removes its access rows.
            Assert.Empty(read.Get<ApplicationDbContext>().RoleAccesses.Where(x => x.RoleId == manager.Id));
        }
    }

    [Fact]
    public async Task Team_FiltersByStatusRoleNameEmailAndLevel_AndKPIs()
    {
        using var scope = factory.Scope();
        var tenantId = await scope.Get<ITenantService>().Add(new Tenant { Name = "Team" });
        var admin = await AddUser(scope, tenantId: tenantId);
        // Alice, Bruno and Carl are children of the admin in the same tenant. Carl has status 4.
        // Dora has no parent and no tenant.
        var alice = await AddUser(scope, "Alice", "Stone", admin.Id, tenantId);
        var bruno = await AddUser(scope, "Bruno", "Marsh", admin.Id, tenantId, email: "bm@clinic.org");
        await AddUser(scope, "Carl", "Pending", admin.Id, tenantId, status: 4);
        await AddUser(scope, "Dora", "Elsewhere");
        var roles = scope.Get<IRoleService>();
        await roles.AddRole(new RoleVM { Name = "Referrer", RoleAccess = [new RoleAccessDto { Id = 4, IsView = true }] }, admin.Id);
        // Single holds because the role list is per creating user.
        var roleId = (await roles.GetAll(admin.Id)).Single().Id;
        // AddToRoleAsync needs the stored role name from GetRoleNameById, not the display name
        // "Referrer".
        var roleName = (await roles.GetRoleNameById(roleId, admin.Id)).Name;
        var userManager = scope.Get<UserManager<User>>();
        Assert.True((await userManager.AddToRoleAsync(alice, roleName)).Succeeded);
        scope.Get<ApplicationDbContext>().InOutBounds.Add(new InOutBound { ReferById = bruno.Id, ReferToId = admin.Id, Customer = new Customer { FirstName = "Cy" } });
        await scope.Get<ApplicationDbContext>().SaveChangesAsync();

        using var read = factory.Scope();
        // Local helper that lists the admin's team with fresh managers from the read scope and
        // casts Data to a team list.
        async Task<List<TeamDto>> Team(SearchPage search) => (List<TeamDto>)(await read.Get<ITeamService>()
            .GetAll(admin.Id, read.Get<UserManager<User>>(), read.Get<RoleManager<Role>>(), search)).Data;
        // The three children are listed; the admin and Dora are not.
        Assert.Equal(3, (await Team(new SearchPage())).Count);
        // Status 1 keeps Alice and Bruno and drops Carl.
        Assert.Equal(2, (await Team(new SearchPage { Status = 1 })).Count);
        // FilterBy 1 searches the members' role accesses. Only Alice holds a role, and Roles
        // carries that role's display name and id.
        var byRole = Assert.Single(await Team(new SearchPage { SearchTerm = "inbound", FilterBy = 1 }));
        Assert.Equal((alice.Id, "Referrer", roleId), (byRole.Id, byRole.Roles.Name, byRole.Roles.Id));
        Assert.Empty(await Team(new SearchPage { SearchTerm = "dashboard", FilterBy = 1 })); // an access no role of the admin has
        // A term that matches nothing gives an empty list, not the whole team.
        Assert.Empty(await Team(new SearchPage { SearchTerm = "no such access", FilterBy = 1 }));
        // FilterBy 2 matches a name substring ("mars" in Marsh), and FilterBy 3 matches the email
        // regardless of case.
        Assert.Equal(bruno.Id, Assert.Single(await Team(new SearchPage { SearchTerm = "mars", FilterBy = 2 })).Id);
        Assert.Equal(bruno.Id, Assert.Single(await Team(new SearchPage { SearchTerm = "CLINIC", FilterBy = 3 })).Id);
        // FilterBy 4 matches the stored role name.
        Assert.Equal(alice.Id, Assert.Single(await Team(new SearchPage { SearchTerm = roleName, FilterBy = 4 })).Id);
        Assert.Empty(await Team(new SearchPage { SearchTerm = "nobody", FilterBy = 4 }));

        // GetKPIs is synchronous and returns a pair. With two status-1 members, one status-4
        // member and Bruno's one referral, the expected pair is (2, 1).
        Assert.Equal((2, 1), read.Get<ITeamService>().GetKPIs(tenantId, admin.Id));
    }

    private static SurveyDto Survey(string title, int type) => new()
    {
        Title = title, SurveyType = type,
        Questions = [new SurveyQuestionDto { Question = "Stars?", QuestionType = 1, AnswerOptions = ["ignored"] },
            new SurveyQuestionDto { Question = "Pick", QuestionType = 2, AnswerOptions = ["Yes", "No"] }]
    };

    [Fact]
    public async Task Surveys_AddGetUpdateDelete_ByTenantIdAndByToken()
    {
        using var scope = factory.Scope();
        var tenantId = Guid.NewGuid();
        var surveys = scope.Get<ISurveyService>();
        var id = await surveys.Add(Survey("Intake", 1), tenantId);
        await surveys.Add(Survey("Provider", 2), tenantId);
        // Update replaces the question list with a single type-4 question that has no options.
        Assert.True(await surveys.Update(id, new SurveyDto { Title = "Intake 2", SurveyType = 1, Questions = [new SurveyQuestionDto { Question = "Why?", QuestionType = 4 }] }, tenantId));
        // The wrong tenant gets false, and the survey is left unchanged.
        Assert.False(await surveys.Update(id, Survey("X", 1), Guid.NewGuid()));

        using var read = factory.Scope();
        var service = read.Get<ISurveyService>();
        var survey = await service.Get(id, tenantId, "UTC");
        Assert.Equal(("Intake 2", 1), (survey.Title, survey.SurveyType));
        // Updated_at is set by the update above.
        Assert.NotNull(survey.Updated_at);
        Assert.Empty(Assert.Single(survey.Questions).AnswerOptions);
        // The wrong tenant gets an empty DTO with Id 0, not null.
        Assert.Equal(0, (await service.Get(id, Guid.NewGuid(), "UTC")).Id);
        // GetAll filters by survey type, so type 2 returns only "Provider".
        var provider = Assert.Single(await service.GetAll(2, tenantId, "UTC"));
        Assert.Equal(["Yes", "No"], provider.Questions.Single(x => x.QuestionType == 2).AnswerOptions);
        Assert.Empty(provider.Questions.Single(x => x.QuestionType == 1).AnswerOptions);
        // Only the tenant in the token matters for listing; the customer and entity ids are
        // arbitrary here.
        var token = MakeToken(new CustomerSurveyTokenVM { TenantId = tenantId, CustomerId = Guid.NewGuid(), UserEntityId = 1 });
        Assert.Equal(id, Assert.Single(await service.GetAll(1, token, "UTC")).Id);
        // A string that does not decode as a token throws "Invalid Token".
        Assert.Equal("Invalid Token", (await Assert.ThrowsAsync<Exception>(() => service.GetAll(1, "not-a-token", "UTC"))).Message);

        Assert.True(await service.Delete(id, tenantId));
        Assert.False(await service.Delete(id, tenantId));
        Assert.Empty(read.Get<ApplicationDbContext>().SurveyQuestions.Where(x => x.SurveyId == id));
    }

    [Fact]
    public async Task Surveys_DefaultsGiveATenantFiveOfEachType()
    {
        using var scope = factory.Scope();
        var tenantId = Guid.NewGuid();
        // Default seeding for a new tenant, expected to give five surveys of each type.
        await scope.Get<ISurveyService>().AddDefaultSurveyQuestions(tenantId);

        using var read = factory.Scope();
        var rmt = await read.Get<ISurveyService>().GetAll(1, tenantId, "UTC");
        var provider = await read.Get<ISurveyService>().GetAll(2, tenantId, "UTC");
        Assert.Equal(5, rmt.Count);
        Assert.Equal(5, provider.Count);
        var first = rmt.Single(x => x.Title == "Overall Satisfaction with the Referral Process");
        // The first default survey has one rating question of type 3 with five answer options.
        var question = Assert.Single(first.Questions);
        Assert.Equal(("How satisfied are you with the referral service you received?", 3), (question.Question, question.QuestionType));
        Assert.Equal(5, question.AnswerOptions.Count);
        Assert.Contains(provider, x => x.Title == "Likelihood to Return to this Provider");
    }

    [Fact]
    public async Task CustomerSurveys_AddByTokenListByTenantAndCustomer_AndKPIs()
    {
        using var scope = factory.Scope();
        var tenantId = Guid.NewGuid();
        var provider = await AddUser(scope, "Pia", "Vance");
        var categoryId = await scope.Get<ICategoryService>().Add(new CategoryDto { Name = "Survey cat" }, tenantId, provider.Id);
        var db = scope.Get<ApplicationDbContext>();
        // The provider user is both owner and entity, so the survey's Provider resolves to "Pia
        // Vance".
        var entity = new UserEntity { UserId = provider.Id, EntityId = provider.Id, CategoryId = categoryId };
        // The customer id is set up front so that the token can carry it.
        var customer = new Customer { Id = Guid.NewGuid(), FirstName = "Carla", LastName = "Diaz", Email = "carla@example.com" };
        db.UserEntities.Add(entity);
        db.Clients.Add(customer);
        await db.SaveChangesAsync();
        var surveys = scope.Get<ISurveyService>();
        var token = MakeToken(new CustomerSurveyTokenVM { TenantId = tenantId, CustomerId = customer.Id, UserEntityId = entity.Id });
        // Local helper for one answer of a given survey type, with a star count and the feedback
        // "f" plus the stars.
        CustomerSurveyAnswerVM Answer(int type, int stars) => new()
        {
            SurveyType = type, Reviews = stars, Feedback = $"f{stars}",
            Questions = [new CustomerSurveyWithTitleDto { Title = "Overall", QuesAns = "Satisfied" }]
        };
        // Each submission holds one answer of each type: stars 5 and 2 here, then 4 and 3. The
        // returned id is this first submission's record.
        var id = await surveys.AddCustomerSurvey(new CustomerSurveyVM { Token = token, Surveys = [Answer(1, 5), Answer(2, 2)] });
        await surveys.AddCustomerSurvey(new CustomerSurveyVM { Token = token, Surveys = [Answer(1, 4), Answer(2, 3)] });
        // A token made from an empty VM with "x" appended cannot be decoded, so the submission
        // throws.
        await Assert.ThrowsAsync<Exception>(() => surveys.AddCustomerSurvey(new CustomerSurveyVM { Token = MakeToken(new CustomerSurveyTokenVM()) + "x" }));

        using var read = factory.Scope();
        var service = read.Get<ISurveyService>();
        var one = await service.GetCustomerSurvey(id, "UTC");
        // CustomerName joins the first and last names with a space.
        Assert.Equal(("Carla Diaz", "carla@example.com", "Pia Vance"), (one.CustomerName, one.CustomerEmail, one.Provider));
        var answer = one.Surveys.Single(x => x.SurveyType == 1);
        Assert.Equal((5, "Overall", "Satisfied", "f5"), (answer.Reviews, answer.Questions[0].Title, answer.Questions[0].QuesAns, answer.Feedback));
        // An unknown id gives a DTO with empty fields rather than null.
        Assert.Null((await service.GetCustomerSurvey(-1, "UTC")).CustomerName);

        // "vance" matches the provider's name, so both submissions are found.
        var all = await service.GetCustomerSurveys(tenantId, new SearchPage { SearchTerm = "vance" }, "UTC");
        Assert.Equal(2, all.TotalCount);
        // Index 1 is the first submission, whose type-2 answer had 2 stars, so the list runs
        // newest first.
        Assert.Equal("f2", ((List<CustomerSurveyDto>)all.Data)[1].Surveys.Single(x => x.SurveyType == 2).Feedback);
        Assert.Equal(0, (await service.GetCustomerSurveys(tenantId, new SearchPage { SearchTerm = "nobody" }, "UTC")).TotalCount);
        // Filtering by customer and type 2 leaves each record holding only its type-2 answer.
        var byCustomer = (List<CustomerSurveyDto>)(await service.GetSurveysByCustomer(customer.Id, 2, new SearchPage(), "UTC")).Data;
        Assert.All(byCustomer, x => Assert.Equal(2, Assert.Single(x.Surveys).SurveyType));

        var kpis = await service.GetCustomerSurveyKPIs(tenantId);
        // Four answers in all. The type-1 answers scored 5 and 4, both positive. The type-2
        // answers scored 2 and 3, both negative, so 3 stars counts as negative.
        Assert.Equal((4, 2, 0, 0, 2), (kpis.TotalReviews, kpis.PositiveRMTReviews, kpis.NegativeRMTReviews, kpis.PositiveESPReviews, kpis.NegativeESPReviews));
        // The stars 5, 4, 3 and 2 each occur once, and no answer has 1 star.
        Assert.Equal((1, 1, 1, 1, 0), (kpis.FiveStarReviews, kpis.FourStarReviews, kpis.ThreeStarReviews, kpis.TwoStarReviews, kpis.OneStarReviews));
    }
}
