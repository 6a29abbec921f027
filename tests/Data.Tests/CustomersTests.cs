/*
 * Exercises the customer, custom-field, trail, notes, material, attachment and profile services
 * end to end, through the real dependency container and one SQLite database that xUnit shares
 * across every test in the class. Each test opens a scope, seeds its own users, categories and
 * customers through the small helpers at the top, then calls the services and asserts on what they
 * return or on rows read back from the context. Because the database is shared, each test makes
 * fresh users and reads only what belongs to them instead of assuming empty tables. Where a test
 * reads through a second scope, that scope has its own context, so the results come from the
 * database rather than from entities the first scope already holds.
 */
using System.Dynamic;
using Data.Services.Contract;
using Data.Utility.Constants;
using Database;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Models.DB;
using Models.DB.CategoriesSpecialty;
using Models.DB.Clients;
using Models.DB.Customers;
using Models.DB.CustomFields;
using Models.DB.Surveys;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.Clients;
using Models.Dto.CustomFields;
using Models.VM;

namespace Data.Tests;

/// <summary>Customers, custom fields, trail, notes, materials, attachments and profile.</summary>
public class CustomersTests(AppFactory factory) : IClassFixture<AppFactory>
{
    /// <summary>
    /// The target type number under which custom fields belong to customers, passed to every field
    /// and display-field call below.
    /// </summary>
    private const int Cust = (int)CustomFieldsTypes.Customer;
    private static ApplicationDbContext Db(IServiceScope scope) => scope.Get<ApplicationDbContext>();

    /// <summary>
    /// Each call gives a new random user name, so repeated calls in the shared database don't reuse
    /// one; callers use the returned user's Id as owner, creator or referee.
    /// </summary>
    private static async Task<User> AddUser(IServiceScope scope, string first = "Ann", string last = "Lee")
    {
        var db = Db(scope);
        var user = new User { UserName = Guid.NewGuid().ToString("N"), FirstName = first, LastName = last };
        db.Users.Add(user);
        await db.SaveChangesAsync();
        return user;
    }

    /// <summary>
    /// Links the given user to another newly added user acting as the entity, under a new category;
    /// callers pass the row's Id where surveys and entity notes are added and its EntityId where
    /// entity notes and materials are listed.
    /// </summary>
    private static async Task<UserEntity> AddUserEntity(IServiceScope scope, string userId)
    {
        var db = Db(scope);
        var entity = new UserEntity { UserId = userId, EntityId = (await AddUser(scope, "Office")).Id, CategoryId = (await AddCategory(scope, "Office")).Id };
        db.UserEntities.Add(entity);
        await db.SaveChangesAsync();
        return entity;
    }

    /// <summary>
    /// The same user is passed as owner and as creator; the result is the new customer's Guid.
    /// </summary>
    private static Task<Guid> AddCustomer(IServiceScope scope, string ownerId, string first = "Jane")
        => scope.Get<ICustomerService>().Add(NewCustomer(first), ownerId, ownerId);

    /// <summary>
    /// Country code US-1 and phone 5550100 are what later assertions see as +1 5550100; the
    /// latitude string comes back as a decimal, and industry and specialties take category and
    /// specialty ids.
    /// </summary>
    private static CustomerVM NewCustomer(string first, string email = "c@example.com", int industry = 0, params int[] specialties) => new()
    {
        FirstName = first, LastName = "Doe", Email = email, CountryCode = "US-1", Phone = "5550100",
        Latitude = "40.5", Longitude = "-73.25", ServiceIndustry = industry, ServiceSpecialty = specialties,
        PreferredContact = (int)PreferredContact.Email, PreferredLanguage = (int)PreferredLanguage.Spanish,
        ServiceInquiryInfo = (int)LeadSourceBreakdown.SocialMedia, Gender = (int)Gender.PreferNotToSay,
        InquiryDate = new DateTime(2024, 1, 2, 12, 0, 0)
    };

    /// <summary>
    /// One specialty per name, in the order given, so callers pick a specialty by index from the
    /// returned category.
    /// </summary>
    private static async Task<Category> AddCategory(IServiceScope scope, string name, params string[] specialties)
    {
        var db = Db(scope);
        var category = new Category { Name = name, Specialties = specialties.Select(x => new Specialty { Name = x, UserId = "admin" }).ToList() };
        db.Categories.Add(category);
        await db.SaveChangesAsync();
        return category;
    }

    /// <summary>
    /// Add answers only true or false, so the id is found by name in the user's listing; Single
    /// needs the name to be unique among the user's customer fields.
    /// </summary>
    private static async Task<long> AddField(IServiceScope scope, string userId, string name, string type = "text")
    {
        var fields = scope.Get<ICustomFieldService>();
        await fields.Add(new CustomFieldVM { Name = name, Type = type, TargetType = Cust }, userId);
        return (await fields.GetAllForListing(userId, Cust)).Single(x => x.Name == name).Id;
    }

    /// <summary>
    /// The form field name is file and the content is the text's UTF-8 bytes.
    /// </summary>
    private static IFormFile File(string name, string content)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(content);
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", name);
    }

    [Fact]
    public async Task Customer_AddUpdateGetDetailsCountDelete()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        var category = await AddCategory(scope, "Care", "Nursing", "Therapy");
        var customers = scope.Get<ICustomerService>();
        // The second specialty is chosen here and the update below switches to the first, so the
        // details must show the replacement and not both.
        var id = await customers.Add(NewCustomer("Jane", industry: category.Id, specialties: category.Specialties[1].Id), owner.Id, owner.Id);
        var other = await AddCustomer(scope, owner.Id, "John");

        using var read = factory.Scope();
        var service = read.Get<ICustomerService>();
        var details = await service.Details(id);
        // Reference ids are ERP followed by five letters or digits, and two customers get
        // different ones.
        Assert.Matches("^ERP[A-Za-z0-9]{5}$", details.ClientRefId);
        Assert.NotEqual(details.ClientRefId, (await service.Get(other)).ClientRefId);
        // The part of the country code after the dash is the dialling code, so US-1 and 5550100
        // give +1 5550100; the industry id is shown as the category's name.
        Assert.Equal(("+1 5550100", 40.5m, "Care"), (details.PhoneWithCountryCode, details.Latitude, details.ServiceIndustryName));
        Assert.Equal(["Therapy"], details.ServiceSpecialtyName);

        var vm = NewCustomer("Janet", industry: category.Id, specialties: category.Specialties[0].Id);
        // The second phone follows the same rule: GB-44 and 7700 give +44 7700.
        vm.CountryCode2 = "GB-44";
        vm.Phone2 = "7700";
        Assert.Equal(id, await service.Update(id, vm, owner.Id));
        // Only the owner can update: anyone else gets null instead of the id.
        Assert.Null(await service.Update(id, vm, "someone-else"));
        var updated = await service.Get(id, owner.Id);
        Assert.Equal(("Janet", "+44 7700"), (updated.FirstName, updated.PhoneWithCountryCode2));
        // With the second country code cleared the update must still go through.
        vm.CountryCode2 = null;
        Assert.Equal(id, await service.Update(id, vm, owner.Id));
        Assert.Null(await service.Get(id, "someone-else"));
        Assert.Equal(["Nursing"], (await service.Details(id)).ServiceSpecialtyName);
        // The owner has two customers: the one added directly and the one added by the helper.
        Assert.Equal(2, service.Count(owner.Id));
        Assert.True(service.IsExist(id, owner.Id));

        // DeleteNew answers with the customer's full name, and null once the customer is gone; its
        // specialty links go with it.
        Assert.Equal("Janet Doe", await service.DeleteNew(id, owner.Id));
        Assert.False(service.IsExist(id, owner.Id));
        Assert.Null(await service.DeleteNew(id, owner.Id));
        Assert.Empty(Db(read).EntitySpecialties.Where(x => x.CustomerId == id));

        (await Db(read).Clients.FindAsync(other)).IsReferred = true;
        await Db(read).SaveChangesAsync();
        // Once the customer is marked referred, DeleteNew throws and the customer is still there.
        await Assert.ThrowsAsync<Exception>(() => service.DeleteNew(other, owner.Id));
        Assert.True(service.IsExist(other, owner.Id));
    }

    [Fact]
    public async Task GetAll_FiltersPagesAndConvertsTime()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        // A second user creates one customer for the owner, so the creator filter has something to
        // find.
        var creator = await AddUser(scope, "Maria", "Creator");
        var customers = scope.Get<ICustomerService>();
        await customers.Add(NewCustomer("Alpha", "alpha@x.org"), owner.Id, owner.Id);
        await customers.Add(NewCustomer("Beta", "beta@y.org"), owner.Id, creator.Id);
        await customers.Add(NewCustomer("Gamma", "gamma@x.org"), owner.Id, owner.Id);

        // Three customers at page size two make two pages, with a next page and no previous one.
        var page = await customers.GetAll(owner.Id, new SearchPage { PageSize = 2 }, "Asia/Tokyo");
        Assert.Equal((3, 2, true, false), (page.TotalCount, page.TotalPages, page.HasNext, page.HasPrevious));
        var first = Assert.IsType<List<CustomerDto>>(page.Data);
        // Newest first: Gamma was added last, so it leads, then Beta.
        Assert.Equal(["Gamma", "Beta"], first.Select(x => x.FirstName));
        var stored = await Db(scope).Clients.Where(x => x.FirstName == "Gamma").Select(x => x.Created_at).SingleAsync();
        // Created_at is shifted from the stored value into the requested zone: Tokyo is nine hours
        // ahead, so a stored 01:00 is shown as 10:00.
        Assert.Equal(stored.AddHours(9), first[0].Created_at);

        // Total matches for a term under one filter number, with times left in UTC.
        async Task<int> Count(string term, int filterBy) => (await customers.GetAll(owner.Id, new SearchPage { SearchTerm = term, FilterBy = filterBy }, "UTC")).TotalCount;
        // The test expects filter 2 to search e-mails ignoring case, two at x.org; filter 1 the
        // first name, one for alp; and filter 3 the phone, which all three share.
        Assert.Equal((2, 1, 3), (await Count("X.ORG", 2), await Count("alp", 1), await Count("5550", 3)));
        // Filter 4 searches the creator's name, so maria finds only the customer the second user
        // created.
        var byCreator = await customers.GetAll(owner.Id, new SearchPage { SearchTerm = "maria", FilterBy = 4 }, "UTC");
        Assert.Equal("Beta", Assert.Single((List<CustomerDto>)byCreator.Data).FirstName);
        // A user with no customers gets null data rather than an empty list.
        Assert.Null((await customers.GetAll("nobody", new(), "UTC")).Data);
    }

    [Fact]
    public async Task GetAllWithCustomField_BuildsColumnsAndFormatsValues()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        var customers = scope.Get<ICustomerService>();
        var fields = scope.Get<ICustomFieldService>();
        var ids = new Dictionary<string, long>();
        // Types are passed upper-cased to the service while the dictionary is keyed by the
        // lower-case type.
        foreach (var (name, type) in new[] { ("Work Phone", "tel"), ("Visit Day", "date"), ("Visit Time", "time"), ("Insured", "checkbox"), ("Plan", "text") })
            ids[type] = await AddField(scope, owner.Id, name, type.ToUpper());
        var id = await AddCustomer(scope, owner.Id);
        await AddCustomer(scope, owner.Id, "Bob");
        // Only the first customer gets values; the second has none, which shows up below as N/A
        // and No. The phone value is a country code and a number joined by an underscore.
        await fields.AddCustomFieldInputsForCustomer(
        [
            new() { CustomFieldsId = ids["tel"], Value = "US-1_5550199" },
            new() { CustomFieldsId = ids["date"], Value = "2024-03-05T10:00:00" },
            new() { CustomFieldsId = ids["time"], Value = "2024-03-05T22:30:00" },
            new() { CustomFieldsId = ids["checkbox"], Value = "true" },
            new() { CustomFieldsId = ids["text"], Value = "Gold plan" }
        ], id);

        // No table set-up: the default static columns between the name and the action.
        var plain = (TableDisplayFieldsDto)(await customers.GetAllWithCustomField(owner.Id, new(), "UTC")).Data;
        // Keys are column names in lower case, with underscores between words.
        Assert.Equal(["name", "email", "phone", "address", "created_by", "created_at", "action"], plain.Columns.Select(x => x.Key));

        // The order given becomes the column order between name and action; Email is listed but
        // inactive, so it is dropped.
        await fields.AddDisplayFieldsCustomFields(owner.Id, Cust,
        [
            new() { Id = ids["text"], IsActive = true }, new() { Id = (long)CustomerStaticTableColumns.Gender, IsActive = true },
            new() { Id = ids["tel"], IsActive = true }, new() { Id = ids["date"], IsActive = true },
            new() { Id = ids["time"], IsActive = true }, new() { Id = ids["checkbox"], IsActive = true },
            new() { Id = (long)CustomerStaticTableColumns.Email, IsActive = false }
        ]);
        var search = await customers.GetAllWithCustomField(owner.Id, new(), "Asia/Tokyo");
        var table = (TableDisplayFieldsDto)search.Data;
        // A custom field's key is its name lower-cased with spaces turned into underscores, so
        // Work Phone gives work_phone; Gender is a static column placed between two custom fields.
        Assert.Equal(["name", "plan", "gender", "work_phone", "visit_day", "visit_time", "insured", "action"], table.Columns.Select(x => x.Key));
        // The total counts customers, not columns or values.
        Assert.Equal(2, search.TotalCount);
        // Rows are expandos, read here through their dictionary view by column key.
        var rows = ((List<ExpandoObject>)table.Data).Cast<IDictionary<string, object>>().ToList();
        var jane = rows.Single(x => ((string)x["name"]).StartsWith("Jane"));
        // The phone value is shown in the same +code form as the customer's own phone, and the
        // gender number as its spaced label.
        Assert.Equal(("Gold plan", "Prefer Not To Say", "+1 5550199"), (jane["plan"], jane["gender"], jane["work_phone"]));
        // The date is shown month-day-year; the time 22:30 plus Tokyo's nine hours is 07:30 AM the
        // next morning; a checkbox value of true is shown as Yes.
        Assert.Equal(("03-05-2024", "07:30 AM", "Yes"), (jane["visit_day"], jane["visit_time"], jane["insured"]));
        var bob = rows.Single(x => ((string)x["name"]).StartsWith("Bob"));
        // With no stored value, a text field shows N/A and a checkbox No.
        Assert.Equal(("N/A", "No"), (bob["plan"], bob["insured"]));

        // FilterBy takes either a custom field id or a static column number, cast down to int.
        async Task<int> Count(string term, long filterBy) => (await customers.GetAllWithCustomField(owner.Id, new SearchPage { SearchTerm = term, FilterBy = (int)filterBy }, "UTC")).TotalCount;
        // A field id searches that field's values and the Name column the name; with 0 the test
        // expects the term to match nothing in particular and both customers to count, even for
        // zzz.
        Assert.Equal((1, 1, 2), (await Count("gold", ids["text"]), await Count("bob", (long)CustomerStaticTableColumns.Name), await Count("zzz", 0)));
    }

    [Fact]
    public async Task EmergencyContact_AddThenUpdate()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        var customers = scope.Get<ICustomerService>();
        var id = await AddCustomer(scope, owner.Id);
        // The contact's id comes back, but the update below finds the contact by customer id
        // instead.
        var contactId = await customers.AddEmergencyContact(new EmergencyContactDto { ClientId = id, FullName = "Sam", Phone = "1" });
        Assert.True(await customers.UpdateEmergencyContact(new EmergencyContactDto { FullName = "Sam Smith", Phone = "2", RelationshipWithInsured = (int)Relationships.Sibling }, id));
        // A customer without an emergency contact makes the update return false.
        Assert.False(await customers.UpdateEmergencyContact(new EmergencyContactDto(), Guid.NewGuid()));
        var contact = await Db(scope).EmergencyContacts.AsNoTracking().SingleAsync(x => x.Id == contactId);
        Assert.Equal(("Sam Smith", "2", (int)Relationships.Sibling), (contact.FullName, contact.Phone, contact.RelationshipWithInsured));
    }

    [Fact]
    public async Task CustomerKPIs_CountSurveysAndPreferences()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        var customers = scope.Get<ICustomerService>();
        // With no customers the KPIs still come back, with zero active.
        Assert.Equal(0, (await customers.GetCustomerKPIs(owner.Id)).ActiveCustomers);
        var a = await AddCustomer(scope, owner.Id, "A");
        await AddCustomer(scope, owner.Id, "B");
        var entity = await AddUserEntity(scope, owner.Id);
        var db = Db(scope);
        // One survey holding three RMT answers of 5, 3 and 1 and two provider answers of 4 and 2.
        db.CustomerSurveys.Add(new CustomerSurvey
        {
            CustomerId = a, UserEntityId = entity.Id,
            CustomerSurveyQuestions =
            [
                new() { SurveyType = (int)SurveyType.RMTSurvey, Reviews = 5 }, new() { SurveyType = (int)SurveyType.RMTSurvey, Reviews = 3 },
                new() { SurveyType = (int)SurveyType.RMTSurvey, Reviews = 1 }, new() { SurveyType = (int)SurveyType.ServiceProviderSurvey, Reviews = 4 },
                new() { SurveyType = (int)SurveyType.ServiceProviderSurvey, Reviews = 2 }
            ]
        });
        await db.SaveChangesAsync();

        var kpis = await customers.GetCustomerKPIs(owner.Id);
        // Two active customers; the RMT reviews 5, 3 and 1 give one satisfied, one neutral and one
        // dissatisfied and an average of 3.0; the provider reviews 4 and 2 give 50.0.
        Assert.Equal((2, 1, 1, 1, 3.0, 50.0), (kpis.ActiveCustomers, kpis.SatisfiedCustomers, kpis.NeutralCustomers, kpis.DissatisfiedCustomers, kpis.AvgCustomerSatisfication, kpis.ProviderServiceSatisfication));
        // Lead source, contact method and language all come from the shared customer template and
        // come back as enum names.
        Assert.Equal(("SocialMedia", "Email", "Spanish"), (kpis.LeadSourceBreakdown, kpis.PreferredContactMethod, kpis.LanguagePreference));
        // A window that starts tomorrow holds no customers.
        Assert.Equal(0, (await customers.GetCustomerKPIs(owner.Id, DateTime.UtcNow.AddDays(1), DateTime.UtcNow.AddDays(2))).ActiveCustomers);
        // A customer without a preferred language must not change the reported preference.
        db.Clients.Add(new Customer { UserId = owner.Id, FirstName = "No language" });
        await db.SaveChangesAsync();
        Assert.Equal("Spanish", (await customers.GetCustomerKPIs(owner.Id)).LanguagePreference);
    }

    [Fact]
    public async Task CreateCustomerOnAcceptInBound_CopiesCustomerOnce()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        // The user the customer is referred to, who receives the copy.
        var receiver = await AddUser(scope);
        var category = await AddCategory(scope, "Care", "Nursing");
        var customers = scope.Get<ICustomerService>();
        var fields = scope.Get<ICustomFieldService>();
        var id = await customers.Add(NewCustomer("Jane", industry: category.Id, specialties: category.Specialties[0].Id), owner.Id, owner.Id);
        var fieldId = await AddField(scope, owner.Id, "Plan");
        await fields.AddCustomFieldInputsForCustomer([new() { CustomFieldsId = fieldId, Value = "Gold" }], id);
        var notes = scope.Get<INotesService>();
        // One public and one private note; only the public one is expected in the copy.
        await notes.AddNotes(new NotesCustomerVM { CustomerId = id, Note = "public", NoteType = (int)NoteType.Public }, owner.Id, owner.Id);
        await notes.AddNotes(new NotesCustomerVM { CustomerId = id, Note = "private", NoteType = (int)NoteType.Private }, owner.Id, owner.Id);
        await scope.Get<IMaterialService>().Add(new MaterialVM { Material = File("scan.pdf", "x") }, id, "files/scan.pdf", owner.Id, "Ann");
        var db = Db(scope);
        // A trail written straight to the context, so the test can see trails travel with the
        // copy.
        db.Trails.Add(new Trail { CustomerId = id, Title = "Customer Referred", Type = (int)TrailTypes.Refer });
        await db.SaveChangesAsync();

        // A fresh scope, so the accept reads the seeded rows from the database.
        using var accept = factory.Scope();
        var inbound = new InOutBound { CustomerId = id, ReferToId = receiver.Id };
        Assert.True(await accept.Get<ICustomerService>().CreateCustomerOnAcceptInBound(inbound, receiver.Id));
        // A second accept still returns true, but the SingleAsync below would throw if it had made
        // another copy.
        Assert.True(await accept.Get<ICustomerService>().CreateCustomerOnAcceptInBound(inbound, receiver.Id));

        using var read = factory.Scope();
        // The copy belongs to the receiver and is loaded with its specialties, custom values with
        // their fields, notes, materials and trails.
        var copy = await Db(read).Clients.Where(x => x.UserId == receiver.Id)
            .Include(x => x.ServiceSpecialty).Include(x => x.CustomerCustomFields).ThenInclude(x => x.CustomFields)
            .Include(x => x.Notes).Include(x => x.Materials).Include(x => x.Trails).SingleAsync();
        var original = await read.Get<ICustomerService>().Get(id);
        // The copy keeps the original's reference id.
        Assert.Equal((original.ClientRefId, "Jane"), (copy.ClientRefId, copy.FirstName));
        Assert.Equal(category.Specialties[0].Id, Assert.Single(copy.ServiceSpecialty).SpecialtyId);
        var value = Assert.Single(copy.CustomerCustomFields);
        // The custom field is made again under the receiver, with the same name and the value
        // carried over.
        Assert.Equal(("Gold", "Plan", receiver.Id), (value.Value, value.CustomFields.Name, value.CustomFields.UserId));
        Assert.Equal("public", Assert.Single(copy.Notes).Note);
        // The material copy points to the same stored path.
        Assert.Equal("files/scan.pdf", Assert.Single(copy.Materials).Path);
        Assert.Equal("Customer Referred", Assert.Single(copy.Trails).Title);
        // An unknown customer id makes the accept throw.
        await Assert.ThrowsAsync<Exception>(() => read.Get<ICustomerService>().CreateCustomerOnAcceptInBound(new InOutBound { CustomerId = Guid.NewGuid() }, receiver.Id));
    }

    [Fact]
    public async Task CustomFields_AddUpdateActivateListAndDelete()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        var fields = scope.Get<ICustomFieldService>();
        
        // Names that clash with a static column of the target throw: email for customers and
        // category for affiliates, while category is allowed for customers.
        Assert.Throws<Exception>(() => fields.CheckDuplicate("email", Cust, owner.Id));
        Assert.Throws<Exception>(() => fields.CheckDuplicate("category", (int)CustomFieldsTypes.Affilliate, owner.Id));
        fields.CheckDuplicate("category", Cust, owner.Id);

        // The listing is sorted by OrderNo, so Since comes before Plan, and the stored type is
        // lower-cased.
        Assert.True(await fields.Add(new CustomFieldVM { Name = "Plan", Type = "Text", TargetType = Cust, OrderNo = 2 }, owner.Id));
        Assert.True(await fields.Add(new CustomFieldVM { Name = "Since", Type = "date", TargetType = Cust, OrderNo = 1 }, owner.Id));
        // The same name under another target doesn't clash and stays out of the customer listing.
        await fields.Add(new CustomFieldVM { Name = "Plan", Type = "text", TargetType = (int)CustomFieldsTypes.Network }, owner.Id);
        var listed = await fields.GetAllForListing(owner.Id, Cust);
        Assert.Equal(["Since", "Plan"], listed.Select(x => x.Name));
        Assert.Equal("text", listed[1].Type);
        var plan = listed[1].Id;
        Assert.Throws<Exception>(() => fields.CheckDuplicate("Plan", Cust, owner.Id));
        // Passing the field's own id leaves it out of the check, so a field doesn't clash with
        // itself.
        fields.CheckDuplicate("Plan", Cust, owner.Id, plan);

        // The name and required flag change only for the field's owner; anyone else gets false.
        Assert.True(await fields.Update("Plan B", true, plan, owner.Id));
        Assert.False(await fields.Update("x", true, plan, "someone-else"));
        // The listed fields become active with the given order number; a second call updates the
        // order, and a call with no fields leaves none active.
        Assert.True(await fields.MakeActive(new CustomFieldActiveVM { TargetType = Cust, CustomFields = [new() { Id = plan, OrderNo = 5 }] }, owner.Id));
        var active = Assert.Single(await fields.GetAll(owner.Id, Cust));
        Assert.Equal(("Plan B", true), (active.Name, active.IsRequired));
        Assert.True(await fields.MakeActive(new CustomFieldActiveVM { TargetType = Cust, CustomFields = [new() { Id = plan, OrderNo = 3 }] }, owner.Id));
        Assert.Equal(3, Assert.Single(await fields.GetAll(owner.Id, Cust)).OrderNo);
        Assert.True(await fields.MakeActive(new CustomFieldActiveVM { TargetType = Cust }, owner.Id));
        Assert.Empty(await fields.GetAll(owner.Id, Cust));

        var id = await AddCustomer(scope, owner.Id);
        await fields.AddCustomFieldInputsForCustomer([new() { CustomFieldsId = plan, Value = "Gold" }], id);
        await fields.AddDisplayFieldsCustomFields(owner.Id, Cust, [new() { Id = plan, IsActive = true }]);
        // With a stored value and a display column, a plain delete throws with a message counting
        // the customers that use the field.
        var refused = await Assert.ThrowsAsync<Exception>(() => fields.Delete(plan, owner.Id, false));
        Assert.Contains("associated with 1 ", refused.Message);
        // Forcing removes the field with its values and display rows; deleting it again gives
        // false.
        Assert.True(await fields.Delete(plan, owner.Id, true));
        Assert.False(await fields.Delete(plan, owner.Id, true));
        Assert.Empty(await fields.GetAllCustomerFieldWithValues(id));
        Assert.Empty(Db(scope).CustomFieldTableDisplayFields.Where(x => x.ParentId == owner.Id));
    }

    [Fact]
    public async Task CustomFieldValues_AddUpdateAndRead_ForCustomerAndEntity()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        var fields = scope.Get<ICustomFieldService>();
        long plan = await AddField(scope, owner.Id, "Plan"), level = await AddField(scope, owner.Id, "Level");
        var id = await AddCustomer(scope, owner.Id);

        // A value of undefined is not stored, so only Gold reads back.
        Assert.True(await fields.AddCustomFieldInputsForCustomer([new() { CustomFieldsId = plan, Value = "Gold" }, new() { CustomFieldsId = level, Value = "undefined" }], id));
        Assert.Equal("Gold", Assert.Single(await fields.GetAllCustomerFieldWithValues(id)).Value);
        // The update replaces Gold with Silver and stores 3 for the field skipped before.
        Assert.True(await fields.UpdateCustomFieldInputsForCustomer([new() { CustomFieldsId = plan, Value = "Silver" }, new() { CustomFieldsId = level, Value = "3" }], id));
        var values = (await fields.GetAllCustomerFieldWithValues(id)).OrderBy(x => x.Name).ToList();
        // Values come back with the field's name and type; the helper made both as text.
        Assert.Equal([("Level", "3", "text"), ("Plan", "Silver", "text")], values.Select(x => (x.Name, x.Value, x.Type)));

        const string entityId = "entity-1";
        Assert.True(await fields.AddCustomFieldInputsForEntity([new() { CustomFieldsId = plan, Value = "A" }], entityId));
        // For entities a value of null is skipped just as undefined is for customers, so only Plan
        // reads back, with its updated value.
        Assert.True(await fields.UpdateCustomFieldInputsForEntity([new() { CustomFieldsId = plan, Value = "B" }, new() { CustomFieldsId = level, Value = "null" }], entityId));
        var entityValue = Assert.Single(await fields.GetAllEntityFieldWithValues(entityId));
        Assert.Equal(("Plan", "B"), (entityValue.Name, entityValue.Value));
    }

    [Fact]
    public async Task TableDisplayFields_DefaultThenSaved()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        var fields = scope.Get<ICustomFieldService>();
        var plan = await AddField(scope, owner.Id, "Plan");

        // With nothing saved, the static customer columns come first, Email leading and active,
        // and then each custom field inactive, one here.
        var defaults = await fields.GetCustomFieldForTableDisplayField(owner.Id, Cust);
        Assert.Equal(StaticTableColumns.CustomerTableStaticColumns.Count + 1, defaults.Count);
        Assert.Equal(("Email", true), (defaults[0].Name, defaults[0].IsActive));
        Assert.Equal(("Plan", false), (defaults[^1].Name, defaults[^1].IsActive));

        // Saved entries lead in the order given, numbered from 1.
        Assert.True(await fields.AddDisplayFieldsCustomFields(owner.Id, Cust,
            [new() { Id = plan, IsActive = true }, new() { Id = (long)CustomerStaticTableColumns.Phone, IsActive = true }]));
        var saved = await fields.GetCustomFieldForTableDisplayField(owner.Id, Cust);
        Assert.Equal([("Plan", true, 1), ("Phone", true, 2)], saved.Take(2).Select(x => (x.Name, x.IsActive, x.OrderNo)));
        // Columns left out of the save still follow, so the total is unchanged and Email stays
        // active.
        Assert.Equal(defaults.Count, saved.Count);
        Assert.Contains(saved, x => x.Name == "Email" && x.IsActive);

        // Another target lists its own static columns by label; the customer field does not
        // appear.
        var network = await fields.GetCustomFieldForTableDisplayField(owner.Id, (int)CustomFieldsTypes.Network);
        Assert.Equal(StaticTableColumns.NetworkTableStaticColumns.Select(x => x.Label), network.Select(x => x.Name));
    }

    [Fact]
    public async Task Trail_AddGetGroupedAndCheckCustomer()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        var referee = await AddUser(scope, "Rita", "Ref");
        var id = await AddCustomer(scope, owner.Id);
        var trails = scope.Get<ITrailService>();
        // Three months back falls in an earlier month, grouped under a month and two-digit year
        // label instead of Today.
        var old = DateTime.UtcNow.AddMonths(-3);
        Assert.True(await trails.Add(new Trail { CustomerId = id, Type = (int)TrailTypes.Refer, ReferById = owner.Id, ReferToId = referee.Id, Title = "now" }));
        await trails.Add(new Trail { CustomerId = id, Type = (int)TrailTypes.Refer, ReferById = owner.Id, Title = "old", Created_at = old, Date = old });
        await trails.Add(new Trail { CustomerId = id, Type = (int)TrailTypes.Visit, ReferById = referee.Id, Title = "visit" });

        // With true, every referral trail of the customer comes back; the visit is left out by its
        // type.
        var all = await trails.Get(id, [TrailTypes.Refer], true, new(), owner.Id, "UTC");
        var groups = Assert.IsType<Dictionary<string, List<TrailDto>>>(all.Data);
        Assert.Equal(2, all.TotalCount);
        // The first name of the user named in ReferToId is filled in.
        Assert.Equal(("now", "Rita"), (groups["Today"].Single().Title, groups["Today"].Single().ReferToFirstName));
        Assert.Equal("old", groups[old.ToString("MMM, yy")].Single().Title);
        // Picks a zone whose date differs from UTC now: before noon UTC, UTC-12 is still on the
        // previous day, and from noon Kiritimati at UTC+14 is already on the next; the visit must
        // still be grouped under Today.
        var zoneOnAnotherDate = DateTime.UtcNow.Hour < 12 ? "Etc/GMT+12" : "Pacific/Kiritimati";
        // With false, only trails the calling user made remain: the visit, not the referral
        // addressed to them.
        var own = await trails.Get(id, [TrailTypes.Refer, TrailTypes.Visit], false, new(), referee.Id, zoneOnAnotherDate);
        Assert.Equal("visit", Assert.Single(((Dictionary<string, List<TrailDto>>)own.Data)["Today"]).Title);

        // The owner and the user the customer was referred to can reach the customer; an unrelated
        // user can't.
        Assert.Equal((true, true, false), (trails.CheckCustomer(id, owner.Id), trails.CheckCustomer(id, referee.Id), trails.CheckCustomer(id, "stranger")));
    }

    [Fact]
    public async Task Notes_AddThreeFormsAndListByCustomerAndEntity()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope, "Nora", "Writer");
        var colleague = await AddUser(scope);
        var entity = await AddUserEntity(scope, owner.Id);
        var customerId = await AddCustomer(scope, owner.Id);
        var notes = scope.Get<INotesService>();
        // The tests treat NoteType 1 as public and 2 as private.
        Assert.True(await notes.AddNotes(new NotesCustomerVM { CustomerId = customerId, Note = "mine", NoteType = 2 }, owner.Id, owner.Id));
        Assert.True(await notes.AddNotes(new NotesCustomerVM { CustomerId = customerId, Note = "theirs", NoteType = 2 }, colleague.Id, colleague.Id));
        Assert.True(await notes.AddNotes(new NotesEntityVM { Note = "public", NoteType = 1 }, colleague.Id, entity.Id, colleague.Id));
        Assert.True(await notes.AddNotes(new NotesEntityVM { Note = "private", NoteType = 2 }, owner.Id, entity.Id, owner.Id));
        // The general form answers with a number above zero instead of a bool.
        Assert.True(await notes.AddNotes(new NotesVM { Note = "general", NoteType = 1, CustomerId = customerId }, owner.Id, owner.Id) > 0);

        // For private notes, false gives only the caller's own, with the writer's first name.
        var note = Assert.Single((NotesDto[])(await notes.GetAllNotesByCustomerId(customerId, owner.Id, 2, false, new(), "UTC")).Data);
        Assert.Equal(("mine", "Nora"), (note.Note, note.CreatedByFirstName));
        // With true, both users' private notes count.
        Assert.Equal(2, (await notes.GetAllNotesByCustomerId(customerId, owner.Id, 2, true, new(), "UTC")).TotalCount);
        // The one public customer note is the one added through the general form.
        Assert.Equal(1, (await notes.GetAllNotesByCustomerId(customerId, owner.Id, 1, false, new(), "UTC")).TotalCount);

        Assert.Equal("public", Assert.Single((NotesDto[])(await notes.GetAllNotesByEntityId(entity.EntityId, owner.Id, 1, new(), "UTC")).Data).Note);
        Assert.Equal("private", Assert.Single((NotesDto[])(await notes.GetAllNotesByEntityId(entity.EntityId, owner.Id, 2, new(), "UTC")).Data).Note);
        // The owner's private entity note is hidden from the other user, whose listing has null
        // data.
        Assert.Null((await notes.GetAllNotesByEntityId(entity.EntityId, colleague.Id, 2, new(), "UTC")).Data);

        // Pages run newest first, whoever wrote them: here the older note's writer has the greater id.
        var (first, last) = string.CompareOrdinal(owner.Id, colleague.Id) > 0 ? (owner, colleague) : (colleague, owner);
        // A new customer, so only the two notes below are paged.
        var later = await AddCustomer(scope, owner.Id);
        await notes.AddNotes(new NotesCustomerVM { CustomerId = later, Note = "older", NoteType = 1 }, first.Id, first.Id);
        await notes.AddNotes(new NotesCustomerVM { CustomerId = later, Note = "newer", NoteType = 1 }, last.Id, last.Id);
        // With page size one, the single row must be the note added last.
        Assert.Equal("newer", Assert.Single((NotesDto[])(await notes.GetAllNotesByCustomerId(later, owner.Id, 1, true, new() { PageSize = 1 }, "UTC")).Data).Note);
        await notes.AddNotes(new NotesEntityVM { Note = "older", NoteType = 1 }, first.Id, entity.Id, first.Id);
        await notes.AddNotes(new NotesEntityVM { Note = "newer", NoteType = 1 }, last.Id, entity.Id, last.Id);
        Assert.Equal("newer", Assert.Single((NotesDto[])(await notes.GetAllNotesByEntityId(entity.EntityId, owner.Id, 1, new() { PageSize = 1 }, "UTC")).Data).Note);
    }

    [Fact]
    public async Task Materials_AddListPathAndDelete_ForEntityAndCustomer()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        var entityId = (await AddUserEntity(scope, owner.Id)).EntityId;
        var customerId = await AddCustomer(scope, owner.Id);
        var materials = scope.Get<IMaterialService>();
        // A user linked to the entity can upload for it; a user without that link gets false.
        Assert.True(await materials.Add(new MaterialVM { Material = File("plan.pdf", "p"), Description = "Care plan" }, entityId, "m/plan.pdf", owner.Id, "Ann Lee"));
        Assert.False(await materials.Add(new MaterialVM(), entityId, "m/x.pdf", "someone-else", "X"));
        Assert.True(await materials.Add(new MaterialVM { Material = File("id.png", "i") }, customerId, "m/id.png", owner.Id, "Ann Lee"));
        // An unknown customer, or a customer of another user, gives false.
        Assert.False(await materials.Add(new MaterialVM(), Guid.NewGuid(), "m/id.png", owner.Id, "Ann Lee"));
        Assert.False(await materials.Add(new MaterialVM(), customerId, "m/id.png", "someone-else", "X"));

        // Name and extension come from the uploaded file name; the creator name and description
        // are the ones passed in.
        var entityMaterial = Assert.Single((List<MaterialDto>)(await materials.GetEntityMaterials(entityId, owner.Id, "", "UTC", new())).Data);
        Assert.Equal(("plan.pdf", ".pdf", "Ann Lee", "Care plan"), (entityMaterial.Name, entityMaterial.FileExtension, entityMaterial.CreateBy, entityMaterial.Description));
        var customerMaterial = Assert.Single((List<MaterialDto>)(await materials.GetCustomerMaterials(customerId, owner.Id, "", "UTC", false, new())).Data);
        Assert.Equal("m/plan.pdf", await materials.GetEntityMaterialPathById(entityMaterial.Id, entityId, owner.Id));
        Assert.Equal("m/id.png", await materials.GetCustomerMaterialPathById(customerMaterial.Id, customerId, owner.Id));
        // Looking up the entity material's id under the customer gives null, and a stranger's
        // lookup throws.
        Assert.Null(await materials.GetCustomerMaterialPathById(entityMaterial.Id, customerId, owner.Id));
        await Assert.ThrowsAsync<Exception>(() => materials.GetCustomerMaterialPathById(customerMaterial.Id, customerId, "someone-else"));
        // A stranger listing customer materials gets null data, but listing entity materials
        // throws.
        Assert.Null((await materials.GetCustomerMaterials(customerId, "someone-else", "", "UTC", false, new())).Data);
        await Assert.ThrowsAsync<Exception>(() => materials.GetEntityMaterials(entityId, "someone-else", "", "UTC", new()));

        // Delete returns the stored path; deleting the same material again throws with the
        // file-not-found message.
        Assert.Equal("m/plan.pdf", await materials.Delete(entityMaterial.Id, entityId, owner.Id));
        Assert.Equal(ExceptionErrors.FileNotFound, (await Assert.ThrowsAsync<Exception>(() => materials.Delete(entityMaterial.Id, entityId, owner.Id))).Message);
        await Assert.ThrowsAsync<Exception>(() => materials.Delete(customerMaterial.Id, customerId, "someone-else"));
        Assert.Equal("m/id.png", await materials.Delete(customerMaterial.Id, customerId, owner.Id));
        Assert.Null((await materials.GetCustomerMaterials(customerId, owner.Id, "", "UTC", false, new())).Data);
    }

    [Fact]
    public async Task Attachments_WriteFindAndRemoveFiles()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        var folder = Path.Combine(Path.GetTempPath(), $"attachments-{Guid.NewGuid():N}");
        var attachments = scope.Get<IAttachmentService>();
        // Both uploads are written into the folder; the user image keeps its .png extension and is
        // tied to the user.
        var imageId = await attachments.UploadUserImg(File("me.png", "image"), folder, owner.Id);
        var docId = await attachments.AddAttachment(File("doc.txt", "document"), folder);

        var image = await attachments.GetById(imageId);
        Assert.EndsWith(".png", image.Path);
        // The file on disk holds exactly the uploaded content.
        Assert.Equal("image", System.IO.File.ReadAllText(Path.Combine(folder, image.Path)));
        var found = await attachments.GetByEntityId(owner.Id);
        Assert.Equal((imageId, image.Path), (found.Id, found.Path));
        var doc = await attachments.GetById(docId);
        // A plain attachment is tied to no user.
        Assert.Null(doc.UserId);

        // DeleteAttachment removes both the file and the row, so a later Delete on that id returns
        // false.
        await attachments.DeleteAttachment(doc, folder);
        Assert.False(System.IO.File.Exists(Path.Combine(folder, doc.Path)));
        Assert.Null(await attachments.GetById(docId));
        Assert.False(await attachments.Delete(docId));
        // Deleting the image row leaves the user with no image attachment.
        Assert.True(await attachments.Delete(imageId));
        Assert.Null(await attachments.GetByEntityId(owner.Id));
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task Profile_SocialLinksImageAndCovers()
    {
        using var scope = factory.Scope();
        var owner = await AddUser(scope);
        var profile = scope.Get<IProfileService>();
        // A second call updates the same row instead of adding another.
        Assert.True(await profile.AddNUpdateSocialLinks(new UserSocialLinksDto { WebLink = "a.org" }, owner.Id));
        Assert.True(await profile.AddNUpdateSocialLinks(new UserSocialLinksDto { WebLink = "b.org", TwitterLink = "t" }, owner.Id));
        var links = Assert.Single(Db(scope).UserSocialLinks.Where(x => x.UserId == owner.Id));
        Assert.Equal(("b.org", "t"), (links.WebLink, links.TwitterLink));

        var folder = Path.Combine(Path.GetTempPath(), $"profile-{Guid.NewGuid():N}");
        // The image is written into an uploads folder under the given root, and its stored path is
        // copied onto the user's ProfileImage.
        Assert.True(await profile.UpdateProfileImg(new ProfileImgVM { Photo = File("me.jpg", "face") }, folder, owner.Id));
        var image = await scope.Get<IAttachmentService>().GetByEntityId(owner.Id);
        Assert.Equal(image.Path, (await Db(scope).Users.AsNoTracking().SingleAsync(x => x.Id == owner.Id)).ProfileImage);
        Assert.Equal("face", System.IO.File.ReadAllText(Path.Combine(folder, "uploads", image.Path)));
        // An unknown user makes the profile image update throw.
        await Assert.ThrowsAsync<Exception>(() => profile.UpdateProfileImg(new ProfileImgVM { Photo = File("x.jpg", "x") }, folder, "nobody"));
        Directory.Delete(folder, true);

        var db = Db(scope);
        db.CoverImages.AddRange(new CoverImages { ImageType = "Gradient", Path = "covers/g.png" }, new CoverImages { ImageType = "Solid", Color = "#fff", Path = "covers/s.png" });
        await db.SaveChangesAsync();
        var covers = profile.GetAllCoverImages().ToList();
        // Covers come back in three fixed groups in this order, Texture empty here, with each path
        // prefixed by the local base address.
        Assert.Equal(["Gradient", "Texture", "Solid"], covers.Select(x => x.ImageType));
        Assert.Empty(covers[1].Images);
        var solid = Assert.Single(covers[2].Images);
        Assert.Equal(("#fff", "http://localhost:5000/covers/s.png"), (solid.Color, solid.Path));

        for (var i = 0; i < 2; i++) // the second time nothing changes
            Assert.True(await profile.UpdateProfileCover(new ProfileCoverVM { CoverPhoto = solid.Id }, owner.Id));
        // The user now points to the chosen cover.
        Assert.Equal(solid.Id, (await db.Users.AsNoTracking().SingleAsync(x => x.Id == owner.Id)).CoverImagesId);
        // An unknown cover id throws.
        await Assert.ThrowsAsync<Exception>(() => profile.UpdateProfileCover(new ProfileCoverVM { CoverPhoto = 999 }, owner.Id));
    }
}
