/*
 * Manages customer records kept in UnitOfWork.Client. It creates them with a unique reference id,
 * updates and deletes them along with their dependent rows, reads single records and paged,
 * filtered lists, computes survey and preference KPIs, and copies a customer with its related data
 * to a new owner when an inbound referral is accepted. Queries are scoped by the owning UserId
 * except in Details, Get(Guid), the emergency contact methods and the acceptance copy. Writes go
 * through UnitOfWork repositories and are committed by SaveChangesAsync. Methods that attach child
 * rows save the parent first so its Id is in place. The table listing returns column definitions
 * together with dynamic rows whose keys must match those column keys.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility;
using Constants = Data.Utility.Constants;
using Data.Utility.Helpers;
using Google;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Models;
using Models.DB;
using Models.DB.CategoriesSpecialty;
using Models.DB.Clients;
using Models.DB.Customers;
using Models.DB.CustomFields;
using Models.Dto.Clients;
using Models.Dto.CustomFields;
using Models.VM;
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Data.Services.Implementation;

/// <summary>
/// UnitOfWork and Mapper are used here without being declared in this class, so they are reached
/// through the BaseService base.
/// </summary>
public class CustomerService:BaseService, ICustomerService
{
    private readonly IConfiguration configuration;
    public CustomerService(IConfiguration configuration)
    {
        this.configuration = configuration;
    }
    /// <summary>
    /// True only when one row matches both the customer Id and userId; the Any runs synchronously
    /// against the query.
    /// </summary>
    public bool IsExist(Guid customerId, string userId)
    {
        return UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId) && x.Id.Equals(customerId)).Any();

    }
    /// <summary>
    /// Creates a customer owned by userId, with createdById as its creator, then links the chosen
    /// specialties and returns the new Id. It runs two saves: the first stores the customer, the
    /// second stores the EntitySpecialty rows that reference model.Id.
    /// </summary>
    public async Task<Guid> Add(CustomerVM vm, string userId, string createdById)
    {
        string refId = string.Empty;
        bool isAlreadyAdded = false;
        // Draws reference ids until one is not used by any customer. The lookup spans all owners,
        // not just userId, and each round costs one database query.
        do
        {
            // The id is the literal ERP followed by what GeneralHelper returns for the length
            // argument 5.
            refId = "ERP" + GeneralHelper.GenerateRandomAlphanumericString(5);
            var checkExist = await UnitOfWork.Client.Get(x => x.ClientRefId == refId);
            isAlreadyAdded = checkExist != null;
        } while (isAlreadyAdded);
        var model = new Customer
        {
            AddressLine1 = vm.AddressLine1,
            AddressLine2 = vm.AddressLine2,
            CommunicationChannels = vm.CommunicationChannels,
            CountryCode = vm.CountryCode,
            Email = vm.Email,
            Phone = vm.Phone,
            CountryCode2 = vm.CountryCode2,
            CreatedById = createdById,
            DOB = vm.DOB,
            FirstName = vm.FirstName,
            Gender = vm.Gender,
            InquiryDate = vm.InquiryDate,
            UserId = userId,
            ClientRefId = refId,
            PrivacyRegulation = vm.PrivacyRegulation,
            PreferredLanguage = vm.PreferredLanguage,
            InquiryDetails = vm.InquiryDetails,
            PreferredContact = vm.PreferredContact,
            ServiceInquiryInfo = vm.ServiceInquiryInfo,
            ServiceInquiryInfoWebsite = vm.ServiceInquiryInfoWebsite,
            Phone2 = vm.Phone2,
            MiddleName = vm.MiddleName,
            IPLogging = vm.IPLogging,
            ServiceIndustry = vm.ServiceIndustry,
            LastName = vm.LastName,
            ReferralSource = (int)Constants.ReferralSourceType.TeamCreated,
        };
        // Coordinates are stored only when both strings parse as decimals. With Latitude "12.5"
        // and Longitude "abc", neither is set, so a half-valid pair is never saved.
        if (decimal.TryParse(vm.Latitude, out decimal latitude) && decimal.TryParse(vm.Longitude, out decimal longitude))
        {
            model.Latitude = latitude;
            model.Longitude = longitude;
        }

        // The display phone uses the last dash-separated piece of CountryCode. For example,
        // "AB-44" splits into "AB" and "44", each gets a plus, and the last gives "+44 5551234"
        // for Phone 5551234. A code with no dash, such as "91", gives "+91". CountryCode must be
        // non-null here, because Split is called on it directly.
        var phonePrefix = model.CountryCode.Split("-").Select(x => "+" + x).LastOrDefault();
        model.PhoneWithCountryCode = phonePrefix + " " + model.Phone;
        // The second number tolerates a null CountryCode2. The prefix is then null, which
        // concatenates as empty and leaves a leading space before Phone2.
        var phonePrefix2 = model?.CountryCode2?.Split("-").Select(x => "+" + x).LastOrDefault();
        model.PhoneWithCountryCode2 = phonePrefix2 + " " + model.Phone2;
        UnitOfWork.Client.Add(model);

        // The customer is saved before specialties are added, so model.Id is in place for the link
        // rows.
        await UnitOfWork.SaveChangesAsync();
        // A null or empty ServiceSpecialty list adds no links; each entry in the list, duplicates
        // included, adds its own row.
        if(vm.ServiceSpecialty?.Any() ?? false)
        {
            foreach(var specialty in vm.ServiceSpecialty)
            {
                UnitOfWork.EntitySpecialty.Add(new EntitySpecialty { CustomerId = model.Id, SpecialtyId = specialty });
            }
        }
        // Commits the specialty links; it still runs when none were added.
        await UnitOfWork.SaveChangesAsync();
        return model.Id;

    }

    /// <summary>
    /// Overwrites a customer owned by userId from the view model and returns its Id, or null when
    /// that owner has no such customer. ClientRefId, ReferralSource, CreatedById and UserId keep
    /// their stored values, and all changes commit in one save.
    /// </summary>
    public async Task<Guid?> Update(Guid id, CustomerVM vm, string userId)
    {
        var client = await UnitOfWork.Client.Get(x => x.UserId.Equals(userId) && x.Id == id);
        if (client == null)
            return null;
        // Unlike the other fields, the coordinates keep their stored values when either input
        // fails to parse.
        if (decimal.TryParse(vm.Latitude, out decimal latitude) && decimal.TryParse(vm.Longitude, out decimal longitude))
        {
            client.Latitude = latitude;
            client.Longitude = longitude;
        }
        client.FirstName = vm.FirstName;
        client.MiddleName = vm.MiddleName;
        client.LastName = vm.LastName;
        client.DOB = vm.DOB;
        client.Gender = vm.Gender;
        client.Phone = vm.Phone;
        client.CountryCode = vm.CountryCode;
        client.Phone2 = vm.Phone2;
        client.CountryCode2 = vm.CountryCode2;
        client.Email = vm.Email;
        client.AddressLine1 = vm.AddressLine1;
        client.AddressLine2 = vm.AddressLine2;
        // Uses the same last-dash-piece rule as Add, but adds the plus after picking the piece:
        // "AB-44" still yields "+44".
        var phonePrefix = "+" + client.CountryCode.Split('-').LastOrDefault();
        client.PhoneWithCountryCode = phonePrefix + " " + client.Phone;
        // The second display phone is rebuilt only when Phone2 is non-empty, so clearing Phone2
        // leaves the old PhoneWithCountryCode2 in place. A null CountryCode2 yields the bare
        // prefix "+".
        if (!string.IsNullOrEmpty(vm.Phone2))
        {
            var phonePrefix2 = "+" + client.CountryCode2?.Split('-').LastOrDefault();
            client.PhoneWithCountryCode2 = phonePrefix2 + " " + client.Phone2;
        }
        client.PrivacyRegulation = vm.PrivacyRegulation;
        client.CommunicationChannels = vm.CommunicationChannels;
        client.IPLogging = vm.IPLogging;
        client.ServiceInquiryInfo = vm.ServiceInquiryInfo;
        client.ServiceInquiryInfoWebsite = vm.ServiceInquiryInfoWebsite;
        client.InquiryDate = vm.InquiryDate;
        client.ServiceIndustry = vm.ServiceIndustry;
        client.InquiryDetails = vm.InquiryDetails;
        client.PreferredContact = vm.PreferredContact;
        client.PreferredLanguage = vm.PreferredLanguage;
        UnitOfWork.Client.Update(client);
        // A null list leaves the specialty links untouched. A non-null list replaces them all, so
        // an empty list removes every link.
        if (vm.ServiceSpecialty != null)
        {
            // Existing links are marked for deletion and the new ones added in the same unit of
            // work; the single save below commits both.
            foreach (var existing in await UnitOfWork.EntitySpecialty.GetAll(x => x.CustomerId == client.Id))
            {
                UnitOfWork.EntitySpecialty.Delete(existing);
            }
            foreach (var specialty in vm.ServiceSpecialty)
            {
                UnitOfWork.EntitySpecialty.Add(new EntitySpecialty { CustomerId = client.Id, SpecialtyId = specialty });
            }
        }
        await UnitOfWork.SaveChangesAsync();
        return client.Id;
    }

    /// <summary>
    /// Maps the DTO to an EmergencyContact with AutoMapper, saves it and returns the Id the entity
    /// holds after the save. No owner check is made.
    /// </summary>
    public async Task<int> AddEmergencyContact(EmergencyContactDto vm)
    {
        var model = Mapper.Map<EmergencyContact>(vm);
        UnitOfWork.EmergencyContact.Add(model);
        await UnitOfWork.SaveChangesAsync();
        return model.Id;
    }
    /// <summary>
    /// Finds the contact by ClientId, copies four fields and stamps Updated_at in UTC. Returns
    /// false when the client has no contact; otherwise it returns the result of SaveChangesAsync.
    /// </summary>
    public async Task<bool> UpdateEmergencyContact(EmergencyContactDto vm, Guid clientId)
    {
        var emergencyContact = await UnitOfWork.EmergencyContact.Get(x => x.ClientId.Equals(clientId));
        if (emergencyContact == null)
            return false;
        emergencyContact.FullName = vm.FullName;
        emergencyContact.Phone = vm.Phone;
        emergencyContact.CountryCode = vm.CountryCode;
        emergencyContact.RelationshipWithInsured = vm.RelationshipWithInsured;
        emergencyContact.Updated_at = DateTime.UtcNow;
        UnitOfWork.EmergencyContact.Update(emergencyContact);

        return await UnitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Deletes a customer owned by userId together with its emergency contact, materials and notes,
    /// and returns "First Last", or null when there is no match. Customers marked IsReferred are
    /// refused with an exception before anything is queued for deletion.
    /// </summary>
    public async Task<string?> DeleteNew(Guid id, string userId)
    {
        var model = await UnitOfWork.Client.Get(x => x.UserId.Equals(userId) && x.Id.Equals(id));
        if (model != null)
        {
            if (model.IsReferred)
            {
                throw new Exception("The customer cannot be deleted because they are currently in a referred state");
            }
            // The contact is removed only when the EmergencyContact navigation is populated on the
            // loaded model.
            if (model.EmergencyContact != null)
                UnitOfWork.EmergencyContact.Delete(model.EmergencyContact);
            // Materials and notes are found by CustomerId; the null and Any checks skip
            // DeleteRange when there are none.
            var materails = await UnitOfWork.Materials.GetAll(x => x.CustomerId.Equals(id));
            if (materails != null && materails.Any())
                UnitOfWork.Materials.DeleteRange(materails.ToArray());
            var notes = await UnitOfWork.Notes.GetAll(x => x.CustomerId.Equals(id));
            if (notes != null && notes.Any())
                UnitOfWork.Notes.DeleteRange(notes.ToArray());
            // The customer delete is queued after its dependents, and one save commits them all
            // together.
            UnitOfWork.Client.Delete(model);
            await UnitOfWork.SaveChangesAsync();
            return model.FirstName + " " + model.LastName;
        }
        return null;
    }
    /// <summary>
    /// Builds a CustomerDto for any customer Id without an owner check, turning null strings into
    /// empty ones; returns null for an unknown Id. Industry and specialty names are filled only
    /// when ServiceIndustry is above zero and the customer has at least one specialty link.
    /// </summary>
    public async Task<CustomerDto> Details(Guid id)
    {
        // Including ServiceSpecialty loads the link rows that the name lookup below reads.
        var model = await UnitOfWork.Client.GetQueryable(x => x.Id == id).Include(x => x.ServiceSpecialty).FirstOrDefaultAsync();
        if (model == null)
        {
            return null!;
        }

        var result = new CustomerDto
        {
            AddressLine1 = model.AddressLine1 ?? string.Empty,
            AddressLine2 = model.AddressLine2 ?? string.Empty,
            CountryCode = model.CountryCode ?? string.Empty,
            Email = model.Email ?? string.Empty,
            Phone = model.Phone ?? string.Empty,
            ClientRefId = model.ClientRefId ?? string.Empty,
            CommunicationChannels = model.CommunicationChannels,
            Phone2 = model.Phone2 ?? string.Empty,
            CountryCode2 = model.CountryCode2 ?? string.Empty,
            Created_at = model.Created_at,
            DOB = model.DOB,
            FirstName = model.FirstName ?? string.Empty,
            MiddleName = model.MiddleName ?? string.Empty,
            LastName = model.LastName ?? string.Empty,
            Gender = model.Gender,
            Id = model.Id,
            InquiryDate = model.InquiryDate,
            InquiryDetails = model.InquiryDetails ?? string.Empty,
            IPLogging = model.IPLogging,
            Latitude = model.Latitude,
            Longitude = model.Longitude,
            PhoneWithCountryCode = model.PhoneWithCountryCode ?? string.Empty,
            PhoneWithCountryCode2 = model.PhoneWithCountryCode2 ?? string.Empty,
            PreferredContact = model.PreferredContact,
            PreferredLanguage = model.PreferredLanguage,
            PrivacyRegulation = model.PrivacyRegulation,
            ServiceIndustry = model.ServiceIndustry,
            ServiceInquiryInfo = model.ServiceInquiryInfo,
            ServiceInquiryInfoWebsite = model.ServiceInquiryInfoWebsite,
            IsReferred = model.IsReferred
        };
        // Loads the category whose Id equals ServiceIndustry, with its specialties, before the
        // industry check runs.
        var categories = UnitOfWork.Category.GetQueryable(x => x.Id == model.ServiceIndustry).Include(x => x.Specialties).ToList();
        if (model?.ServiceIndustry > 0)
        {
            if (model?.ServiceSpecialty?.Any() ?? false)
            {
                var category = categories.FirstOrDefault(x => x.Id == model.ServiceIndustry);
                if (category?.Specialties != null)
                {
                    // Keeps only those specialties of the category that the customer links to. For
                    // example, category specialties 3, 5 and 8 with links 5 and 9 give just the
                    // name of 5.
                    var specialties = category.Specialties.Where(specialty => model.ServiceSpecialty.Any(z => z.SpecialtyId == specialty.Id));
                    result.ServiceSpecialtyName = specialties.Select(specialty => specialty.Name).ToArray();
                    result.ServiceIndustryName = category.Name;
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Returns the AutoMapper projection only when the customer belongs to userId; otherwise null.
    /// </summary>
    public async Task<CustomerDto> Get(Guid id,string userId)
    {
        var model = await UnitOfWork.Client.Get(x => x.UserId.Equals(userId) && x.Id == id);
        if (model == null)
        {
            return null;
        }
        return Mapper.Map<CustomerDto>(model);

    }
    /// <summary>
    /// Same mapping as the owner-checked overload, but for any customer Id.
    /// </summary>
    public async Task<CustomerDto> Get(Guid id)
    {
        var model = await UnitOfWork.Client.Get(x => x.Id == id);
        if (model == null)
        {
            return null!;
        }
        return Mapper.Map<CustomerDto>(model);

    }

    /// <summary>
    /// Synchronous count of the customers owned by userId.
    /// </summary>
    public int Count(string userId)
    {
        return UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId)).Count();
    }
    /// <summary>
    /// Returns one page of userId's customers, newest first, with FilterBy choosing the field
    /// searched. When the owner has no customers at all, the search object comes back unchanged
    /// with Data not set.
    /// </summary>
    public async Task<SearchPage> GetAll(string userId, SearchPage search, string timezone)
    {
        var query = UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId));
        if (!query.Any())
            return search;
        if (!String.IsNullOrEmpty(search.SearchTerm))
        {
            // 1 matches first or last name, 2 the email, 3 the display phone, and 4 the creator's
            // first or last name, each by lower-cased substring. Any other value ignores the term.
            switch (search.FilterBy)
            {
                case 1:
                    query = query.Where(x => x.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) || x.LastName != null && x.LastName.ToLower().Contains(search.SearchTerm.ToLower()));
                    break;
                case 2:
                    query = query.Where(x => x.Email.ToLower().Contains(search.SearchTerm.ToLower()));
                    break;
                case 3:
                    query = query.Where(x => x.PhoneWithCountryCode != null && x.PhoneWithCountryCode.ToLower().Contains(search.SearchTerm.ToLower()));
                    break;
                case 4:
                    query = query.Where(x => x.CreatedBy != null && (x.CreatedBy.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) || (x.CreatedBy.LastName != null && x.CreatedBy.LastName.ToLower().Contains(search.SearchTerm.ToLower()))));
                    break;
                default:
                    break;
            }
        }

        // Pages start at 1: page 3 with PageSize 10 skips 20 rows and takes 10. The total comes
        // from a second query over the same filter.
        var models = await query.OrderByDescending(x => x.Created_at).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();
        search.TotalCount = query.Count();
        // Rounds up, so 25 rows at 10 per page gives 3 pages. HasNext is then false on page 3, and
        // HasPrevious is true on any page above 1.
        search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
        search.HasNext = search.CurrentPage < search.TotalPages;
        search.HasPrevious = search.CurrentPage > 1;

        var result = Mapper.Map<List<CustomerDto>>(models);
        foreach (var item in result)
        {
            // Created_at is shifted to the caller's timezone on the mapped DTOs, not on the loaded
            // entities.
            item.Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, timezone);
        }
        search.Data = result;
        return search;
    }

    /// <summary>
    /// Returns a page of userId's customers as a table: column definitions plus one dynamic row per
    /// customer, keyed by column key. Columns come from the user's active display settings for the
    /// customer target, or from the default static columns when there are none, and are always
    /// bracketed by Full Name and Action.
    /// </summary>
    public async Task<SearchPage> GetAllWithCustomField(string userId, SearchPage search, string timezone)
    {
        TableDisplayFieldsDto tableDisplayFieldsDto = new TableDisplayFieldsDto();
        // CreatedBy and ServiceSpecialty are included because the row builder reads the creator's
        // names and the specialty links.
        var query = UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId)).Include(x => x.CreatedBy).Include(x => x.ServiceSpecialty).AsQueryable();
        // Active display rows for this user and the customer target. Each ColumnId is either a
        // static column Id or a custom field Id.
        var tableDisplayFieldsOrder = await UnitOfWork.CustomFieldTableDisplayFields.GetAll(x => x.ParentId.Equals(userId) && x.IsActive && x.TargetType == (int)Constants.CustomFieldsTypes.Customer);
        var displayFieldsIds = tableDisplayFieldsOrder.Select(x => x.ColumnId).ToArray();
        // Ids of all the owner's customers, taken before filtering or paging. This lets
        // customerFieldList hold the displayed custom-field values for every customer, which the
        // custom-field filter below relies on.
        var clientIds = query.Select(x => x.Id).ToList();
        var customerFieldList = await UnitOfWork.CustomerCustomFields.GetQueryable(x => displayFieldsIds.Contains(x.CustomFieldsId) && clientIds.Contains(x.ClientId)).Include(x => x.CustomFields).ToListAsync();
        // Only the user's custom fields named in the display settings; these drive both the custom
        // columns and the custom row values.
        var customFields = await UnitOfWork.CustomFields.GetAll(x => x.UserId.Equals(userId) && displayFieldsIds.Contains(x.Id));
        List<TableDisplayFieldsColumnDto> fieldDtoList = new List<TableDisplayFieldsColumnDto>();
        // With display settings, only the selected static columns are kept. Without them, every
        // static column remains and IsDefault decides which ones are shown.
        if (tableDisplayFieldsOrder.Any() == true)
        {
            fieldDtoList = Constants.StaticTableColumns.CustomerTableStaticColumns.Where(x => displayFieldsIds.Contains(x.Id)).ToList();
        }
        else
        {
            fieldDtoList = Constants.StaticTableColumns.CustomerTableStaticColumns;
        }
        // Full Name is always the first column, whatever the settings say.
        tableDisplayFieldsDto.Columns.Add(new TableDisplayFieldsColumnDto { Label = "Full Name", Key = "name", Id = (long)Constants.CustomerStaticTableColumns.Name, FilterBy = true });
        if (tableDisplayFieldsOrder.Any())
        {
            // Columns follow OrderNo. Each ColumnId is tried as a custom field first and then as a
            // static column, so a custom field sharing an Id with a static column wins. When
            // neither matches, a column with an empty label and key and Id 0 is still added.
            foreach (var item in tableDisplayFieldsOrder.OrderBy(x => x.OrderNo))
            {
                var tableDisplayFieldsColumnDto = new TableDisplayFieldsColumnDto();
                string key = string.Empty;
                string label = string.Empty;
                long Id = 0;
                bool FilterBy = false;
                string alias = string.Empty;

                var cf = customFields.FirstOrDefault(x => x.Id == item.ColumnId);
                if (cf != null)
                {
                    label = cf.Name;
                    Id = cf.Id;
                    // Custom columns are filterable only for the tel, email and text types.
                    FilterBy = cf.Type.Equals("tel") || cf.Type.Equals("email") || cf.Type.Equals("text");
                    // The key is the field name with spaces turned to underscores and lowercased,
                    // so "Policy Number" becomes "policy_number". The row values below use the
                    // same transformation, so the two must stay in step.
                    alias = cf.Name.Replace(" ", "_").ToLower();
                }
                else
                {
                    var staticField = fieldDtoList.FirstOrDefault(x => x.Id == item.ColumnId);
                    if (staticField != null)
                    {
                        label = staticField.Label;
                        Id = staticField.Id;
                        FilterBy = staticField.FilterBy;
                        // A static column without a Key falls back to the same
                        // underscore-lowercase form of its Label.
                        alias = string.IsNullOrEmpty(staticField.Key) ? staticField.Label.Replace(" ", "_").ToLower() : staticField.Key;
                    }
                }
                tableDisplayFieldsColumnDto.FilterBy = FilterBy;
                tableDisplayFieldsColumnDto.Id = Id;
                tableDisplayFieldsColumnDto.Label = label;
                tableDisplayFieldsColumnDto.Key = alias;
                tableDisplayFieldsDto.Columns.Add(tableDisplayFieldsColumnDto);
            }
        }
        else
        {
            foreach (var item in fieldDtoList)
            {
                if (item.IsDefault)
                    tableDisplayFieldsDto.Columns.Add(new TableDisplayFieldsColumnDto
                    {
                        FilterBy = item.FilterBy,
                        Id = item.Id,
                        Label = item.Label,
                        Key = string.IsNullOrEmpty(item.Key) ? item.Label.Replace(" ", "_").ToLower() : item.Key,
                        Sortable = item.Sortable
                    });
            }
        }
        // Action always closes the column list.
        tableDisplayFieldsDto.Columns.Add(new TableDisplayFieldsColumnDto { Id = 0, Key = "action", Label = "Action", Sortable = false });
        // With no customers, the columns are returned with no rows added.
        if (!query.Any())
        {
            search.Data = tableDisplayFieldsDto;
            return search;
        }
        // An empty term or FilterCustomerType.ALL skips filtering entirely.
        if (!String.IsNullOrEmpty(search.SearchTerm) && search.FilterBy != (int)FilterCustomerType.ALL)
        {

            switch (search.FilterBy)
            {
                case (int)FilterCustomerType.NAME:
                    query = query.Where(x => x.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) || x.LastName != null && x.LastName.ToLower().Contains(search.SearchTerm.ToLower()));
                    break;
                case (int)FilterCustomerType.EMAIL:
                    query = query.Where(x => x.Email.ToLower().Contains(search.SearchTerm.ToLower()));
                    break;
                case (int)FilterCustomerType.PHONE:
                    query = query.Where(x => x.PhoneWithCountryCode != null && x.PhoneWithCountryCode.ToLower().Contains(search.SearchTerm.ToLower()));
                    break;
                case (int)FilterCustomerType.CREATED_BY:
                    // Each space-separated word must appear in the creator's first or last name.
                    // "John Smith" matches a creator named John Smithson but not John Doe.
                    var terms = search.SearchTerm.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    query = query.Where(x => x.CreatedBy != null &&
                                     terms.All(term =>
                                     (x.CreatedBy.FirstName != null && x.CreatedBy.FirstName.ToLower().Contains(term.ToLower())) ||
                                     (x.CreatedBy.LastName != null && x.CreatedBy.LastName.ToLower().Contains(term.ToLower())))
                                    );
                    break;
                case (int)FilterCustomerType.ADDRESS:
                    // Applies the same word-by-word rule across both address lines, but a customer
                    // with no AddressLine1 never matches.
                    var terms1 = search.SearchTerm.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    query = query.Where(x => x.AddressLine1 != null && terms1.All(term => (x.AddressLine1 != null && x.AddressLine1.ToLower().Contains(term.ToLower())) || (x.AddressLine2 != null && x.AddressLine2.ToLower().Contains(term.ToLower()))));
                    break;
                default:
                    // Any other FilterBy is taken as a custom field Id. The term is matched in
                    // memory against the preloaded values, so only displayed custom fields can be
                    // searched this way.
                    var customerIds = customerFieldList.Where(x => x.CustomFieldsId == search.FilterBy && x.Value != null && x.Value.ToLower().Contains(search.SearchTerm.ToLower())).Select(x => x.ClientId).ToList();
                    query = query.Where(x => customerIds.Contains(x.Id));
                    break;
            }
        }
        // Paging and totals use the same arithmetic as GetAll.
        var models = await query.OrderByDescending(x => x.Created_at).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();
        search.TotalCount = query.Count();
        search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
        search.HasNext = search.CurrentPage < search.TotalPages;
        search.HasPrevious = search.CurrentPage > 1;
        List<ExpandoObject> expandoObjectList = new List<ExpandoObject>();
        // Categories for every industry on this page are loaded in one query and then looked up
        // per row.
        var categoryIds = models.Select(x=>x.ServiceIndustry).ToArray();
        var allCategories = UnitOfWork.Category.GetQueryable(x => categoryIds.Contains(x.Id)).Include(x=>x.Specialties).ToList();
        foreach (var customer in models)
        {
            if (customer != null)
            {
                ExpandoObject customerObject = new ExpandoObject();
                customerObject.TryAdd("id", customer.Id);
                // Missing middle or last names become empty strings, so a customer with no middle
                // name shows two spaces between the other names.
                customerObject.TryAdd("name", $"{customer.FirstName} {customer?.MiddleName ?? string.Empty} {customer?.LastName ?? string.Empty}");
                customerObject.TryAdd("isReferred", customer.IsReferred);
                // A value is produced for every static column in fieldDtoList. When no settings
                // exist, that includes non-default columns the table does not list.
                foreach (var item in fieldDtoList)
                {
                    switch (item.Id)
                    {
                        case (long)Constants.CustomerStaticTableColumns.Name:
                            // Handled in the beginning
                            break;
                        case (long)Constants.CustomerStaticTableColumns.CreatedBy:
                            // The creator's names are joined with two spaces, and empty strings
                            // stand in when there is no creator.
                            customerObject.TryAdd("created_by", $"{customer?.CreatedBy?.FirstName ?? string.Empty}  {customer?.CreatedBy?.LastName ?? string.Empty}");
                            break;
                        case (long)Constants.CustomerStaticTableColumns.CreatedAt:
                            customerObject.TryAdd("created_at", TimeZoneConverter.ConvertToTimezone(customer.Created_at, timezone));
                            break;
                        case (long)Constants.CustomerStaticTableColumns.InquiryDetails:
                            customerObject.TryAdd("inquiryDetails", customer.InquiryDetails);
                            break;
                        case (long)Constants.CustomerStaticTableColumns.ServiceSpecialties:
                            string[] specialtyNames = Array.Empty<string>();
                            int[] specialtyIds = Array.Empty<int>();
                            // Names and ids stay empty unless the industry is above zero, the
                            // customer has a specialty link and the category was loaded. Only
                            // specialties of the customer's own industry are listed.
                            if (customer?.ServiceIndustry > 0)
                            {
                                if (customer?.ServiceSpecialty?.Any() ?? false)
                                {
                                    var category = allCategories.FirstOrDefault(x => x.Id == customer?.ServiceIndustry);
                                    if(category?.Specialties !=null)
                                    {
                                        var specialties = category.Specialties.Where(specialty => customer.ServiceSpecialty.Any(z => z.SpecialtyId == specialty.Id));
                                        specialtyNames = specialties.Select(specialty => specialty.Name).ToArray();
                                        specialtyIds = specialties.Select(specialty => specialty.Id).ToArray();
                                    }
                                }
                            }

                            customerObject.TryAdd("serviceSpecialtiesName", specialtyNames);
                            customerObject.TryAdd("serviceSpecialty", specialtyIds);
                            break;
                        case (long)Constants.CustomerStaticTableColumns.ServiceIndustry:
                            string industryName = string.Empty;
                            // Industry 0 gives an empty name; a nonzero Id missing from the loaded
                            // categories gives null.
                            if (customer?.ServiceIndustry !=null)
                            {
                                if (customer != null && customer?.ServiceIndustry != 0)
                                {
                                    industryName = allCategories.Where(x => x.Id == customer?.ServiceIndustry).FirstOrDefault()?.Name;
                                }
                            }
                            customerObject.TryAdd("serviceIndustryName", industryName);
                            customerObject.TryAdd("serviceIndustry", customer?.ServiceIndustry);
                            break;
                        case (long)Constants.CustomerStaticTableColumns.PreferredContact:
                            {
                                // Null or 0 shows N/A. Any other value is cast to
                                // Constants.PreferredContact, and its enum name is passed through
                                // SpaceBeforeCapitalLetter.
                                string preferredContactName = "N/A";
                                if (customer != null && customer.PreferredContact != null && customer.PreferredContact != 0)
                                {
                                    Constants.PreferredContact preferredContact = (Constants.PreferredContact)customer.PreferredContact;
                                    preferredContactName = SpaceBeforeCapitalLetter.AddSpaceBeforeCapitalLetter(preferredContact.ToString());
                                }
                                customerObject.TryAdd("preferredContact", preferredContactName);
                            }
                            break;
                        case (long)Constants.CustomerStaticTableColumns.PreferredLanguage:
                            {
                                // Same rule as the contact method, using
                                // Constants.PreferredLanguage.
                                string preferredLanguageName = "N/A";
                                if (customer != null && customer?.PreferredLanguage != null && customer?.PreferredLanguage != 0)
                                {
                                    Constants.PreferredLanguage preferredLanguage = (Constants.PreferredLanguage)customer.PreferredLanguage;
                                    preferredLanguageName = SpaceBeforeCapitalLetter.AddSpaceBeforeCapitalLetter(preferredLanguage.ToString());
                                }
                                customerObject.TryAdd("preferredLanguage", preferredLanguageName);
                            }

                            break;
                        case (long)Constants.CustomerStaticTableColumns.Gender:
                            // A null gender gives an empty string; otherwise the Constants.Gender
                            // name is formatted the same way.
                            customerObject.TryAdd("gender", customer?.Gender == null ? string.Empty : SpaceBeforeCapitalLetter.AddSpaceBeforeCapitalLetter(((Constants.Gender)customer.Gender).ToString()));
                            break;
                        case (long)Constants.CustomerStaticTableColumns.Email:
                            customerObject.TryAdd("email", customer.Email);
                            break;
                        case (long)Constants.CustomerStaticTableColumns.Address:
                            var line2 = customer?.AddressLine2 != null && (string.IsNullOrEmpty(customer.AddressLine2) || customer.AddressLine2.Equals("null")) ? string.Empty : customer?.AddressLine2;
                            customerObject.TryAdd("address", $"{line2} {customer?.AddressLine1 ?? string.Empty}");
                            break;
                        case (long)Constants.CustomerStaticTableColumns.Phone:
                            // The phone is rebuilt from CountryCode with the last-dash-piece rule,
                            // not read from PhoneWithCountryCode.
                            var codeToArr = customer.CountryCode.Split("-");
                            customerObject.TryAdd("phone", $"+{codeToArr.LastOrDefault()} {customer.Phone}");
                            break;
                        case (long)Constants.CustomerStaticTableColumns.InquiryDate:
                            // A null inquiry date becomes an empty string; any other date is
                            // shifted to the caller's timezone.
                            customerObject.TryAdd("inquiryDate", customer?.InquiryDate == null ? string.Empty : TimeZoneConverter.ConvertToTimezone(customer.InquiryDate.Value, timezone));
                            break;
                        case (long)Constants.CustomerStaticTableColumns.ReferralSource:
                            // ReferralSource 0 shows N/A; other values show the raw
                            // ReferralSourceType name with no spacing.
                            customerObject.TryAdd("referralSource", customer?.ReferralSource == 0 ? "N/A" : ((Constants.ReferralSourceType)customer.ReferralSource).ToString());
                            break;
                        default:
                            break;
                    }
                }
                // custom fields columns
                foreach (var customItem in customFields)
                {
                    // A value is added for each displayed custom field, keyed the same way as its
                    // column alias.
                    object? value = null;
                    var custom = customerFieldList.FirstOrDefault(x => x.ClientId.Equals(customer.Id) && x.CustomFieldsId == customItem.Id);
                    if (custom != null)
                    {
                        if (custom.CustomFields != null && custom.CustomFields.Type.Equals("tel"))
                        {
                            // Phone values are stored as a country code and a number joined by an
                            // underscore, so "AB-44_5551234" becomes "+44 5551234". A last part
                            // equal to the literal "null" leaves value null, which falls back to
                            // N/A below.
                            var codeToArr = custom.Value.Split("_");
                            var countryNumber = codeToArr.LastOrDefault() ?? "null";
                            if (codeToArr != null && codeToArr.Count() > 0 && codeToArr.Any() && !countryNumber.Equals("null"))
                            {
                                var countryCodeToArr = codeToArr[0].Split("-");
                                value = $"+{countryCodeToArr.LastOrDefault()} {codeToArr[1]}";
                            }
                        }
                        else if (custom.CustomFields != null && custom.CustomFields.Type.Equals("time"))
                        {
                            // Times and dates are parsed with DateTime.Parse, shifted to the
                            // caller's timezone, and shown as 12-hour "hh:mm tt" or as
                            // "MM-dd-yyyy".
                            value = TimeZoneConverter.ConvertToTimezone(DateTime.Parse(custom.Value), timezone).ToString("hh:mm tt");
                        }
                        else if (custom.CustomFields != null && custom.CustomFields.Type.Equals("date"))
                        {
                            value = TimeZoneConverter.ConvertToTimezone(DateTime.Parse(custom.Value), timezone).ToString("MM-dd-yyyy");
                        }
                        else if (custom.CustomFields != null && custom.CustomFields.Type.Equals("checkbox"))
                        {
                            // Only the exact string "true" reads as Yes.
                            value = custom.Value.Equals("true") ? "Yes" : "No";
                        }
                        else
                        {
                            value = custom.Value;
                        }
                    }
                    // Missing values show No for checkboxes and N/A for any other type.
                    if (custom == null || value == null)
                    {
                        if (customItem.Type.Equals("checkbox"))
                        {
                            value = "No";
                        }
                        else
                        {
                            value = "N/A";
                        }
                    }
                    // TryAdd keeps the first value stored under a key, so a custom field whose key
                    // matches an earlier key does not overwrite it.
                    customerObject.TryAdd(customItem.Name.Replace(" ", "_").ToLower(), value);
                }
                expandoObjectList.Add(customerObject);
            }
        }
        tableDisplayFieldsDto.Data = expandoObjectList;
        search.Data = tableDisplayFieldsDto;
        return search;
    }
    /// <summary>
    /// Computes dashboard figures for userId's customers created within an optional date range
    /// whose bounds are inclusive; either bound may be null. Returns a default CustomerKPIsDto when
    /// no customer matches.
    /// </summary>
    public async Task<CustomerKPIsDto> GetCustomerKPIs(string userId, DateTime? fromDate, DateTime? toDate)
    {
        var query = UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId) &&
        (fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate));
            
        if (!query.Any())
            return new CustomerKPIsDto();
        var models = await query.OrderByDescending(x => x.Created_at).ToListAsync();
        var customerIds = models.Select(x => x.Id).ToList();
        // Flattens the questions from every survey of the selected customers; the counts below run
        // against this query.
        var surveyResponses = UnitOfWork.CustomerSurvey.GetQueryable(x => customerIds.Contains(x.CustomerId)).SelectMany(x => x.CustomerSurveyQuestions).AsQueryable();
        // Only satisfaction answers rated at least SurveyLevel.ONE are counted. Levels ONE to TWO
        // count as dissatisfied, THREE as neutral and FOUR to FIVE as satisfied. These are counts
        // of answers, so a customer with several answers contributes several times.
        var satisfactionAnswers = surveyResponses.Where(s => s.SurveyType == (int)SurveyTypeProvider.SATISFIED_SCORE_RATE && s.Reviews >= (int)SurveyLevel.ONE);
        var dissatisfiedCount = satisfactionAnswers.Count(s => s.Reviews >= (int)SurveyLevel.ONE && s.Reviews <= (int)SurveyLevel.TWO);
        var customerNeutralCounts = satisfactionAnswers.Count(s => s.Reviews == (int)SurveyLevel.THREE);
        var totalSatisfied = satisfactionAnswers.Count(s => s.Reviews >= (int)SurveyLevel.FOUR && s.Reviews <= (int)SurveyLevel.FIVE);
        // Averages the raw Reviews values, or gives 0 when there are no answers.
        var averageRatingCustomerSatisfaction = satisfactionAnswers.Any() ? satisfactionAnswers.Average(s => s.Reviews) : 0; // avg. customer 

        #region Most Satisfied Customers
        // Provider satisfaction is the share of likelihood answers at level FOUR or above. For
        // example, 3 of 4 gives 75, and no answers gives 0.
        var providerAnswers = surveyResponses.Where(s => s.SurveyType == (int)SurveyTypeProvider.LIKELIHOOD_RATE && s.Reviews >= (int)SurveyLevel.ONE);
        var satisfiedProviderAnswerCount = providerAnswers.Count(s => s.Reviews >= (int)SurveyLevel.FOUR);
        var providerSatisfactionPercent = providerAnswers.Count() > 0 ? ((double)satisfiedProviderAnswerCount / providerAnswers.Count()) * 100 : 0;
        #endregion

        #region lead source breackdowm
        // Picks the most frequent ServiceInquiryInfo name; a value with no
        // Constants.LeadSourceBreakdown name reads as empty. On a tie, the value seen first in
        // newest-first order wins, because GroupBy keeps first-seen order and the descending sort
        // is stable.
        var leadSourceBreakdown = models.GroupBy(c => c.ServiceInquiryInfo)
                                 .Select(g => new
                                 {
                                     LeadSourceName = Enum.GetName(typeof(Constants.LeadSourceBreakdown), g.Key) ?? string.Empty,
                                     Count = g.Count()
                                 })
                                 .OrderByDescending(x => x.Count).FirstOrDefault()?.LeadSourceName ?? string.Empty;
        // Same rule, applied to the most common preferred contact method.
        var customerCommunicationChannelPreferences = models.GroupBy(c => c.PreferredContact)
                                 .Select(g => new
                                 {
                                     LeadSourceName = Enum.GetName(typeof(Constants.PreferredContact), g.Key) ?? string.Empty,
                                     Count = g.Count()
                                 }).OrderByDescending(x => x.Count).FirstOrDefault()?.LeadSourceName ?? string.Empty;
        // Same rule for language, with a null language grouped and named as 0.
        var customerLanguagePreferences = models.GroupBy(c => c.PreferredLanguage)
                                 .Select(g => new
                                 {
                                     LeadSourceName = Enum.GetName(typeof(Constants.PreferredLanguage), g.Key ?? 0) ?? string.Empty,
                                     Count = g.Count()
                                 }).OrderByDescending(x => x.Count).FirstOrDefault()?.LeadSourceName ?? string.Empty;
        #endregion

        var customerSatisfaction = new CustomerKPIsDto
        {
            ActiveCustomers = models.Count,
            SatisfiedCustomers = totalSatisfied,
            DissatisfiedCustomers = dissatisfiedCount,
            NeutralCustomers = customerNeutralCounts,
            AvgCustomerSatisfication = averageRatingCustomerSatisfaction,
            LikelihoodRecommendReferral = 0,
            LikelihoodReturnProvider = 0,
            LeadSourceBreakdown = leadSourceBreakdown ?? string.Empty,
            PreferredContactMethod = customerCommunicationChannelPreferences ?? string.Empty,
            LanguagePreference = customerLanguagePreferences ?? string.Empty,
            ProviderServiceSatisfication = providerSatisfactionPercent
        };

        return customerSatisfaction;
    }
    #region Customer after accepted inBound
    /// <summary>
    /// Runs when an inbound referral is accepted. It copies the referred customer, with its
    /// specialties, custom field values, public notes, materials and trail, to a new customer owned
    /// by currentUserOrParentId. It returns true at once when a customer with the same ClientRefId
    /// already exists for the referral's ReferToId, so accepting again does not copy twice. It
    /// throws when the source customer is missing.
    /// </summary>
    public async Task<bool> CreateCustomerOnAcceptInBound(InOutBound model, string currentUserOrParentId)
    {
        // Loads every relation that is copied below in a single query.
        var client = await UnitOfWork.Client.GetQueryable(x => x.Id.Equals(model.CustomerId)).Include(x => x.CustomerCustomFields).ThenInclude(x => x.CustomFields).Include(x => x.ServiceSpecialty).Include(x => x.Trails).Include(x => x.Notes).Include(x => x.Materials).AsQueryable().FirstOrDefaultAsync();
        if (client == null)
            throw new Exception("Client not found");
        var checkIfAccepted = await UnitOfWork.Client.Get(x => x.ClientRefId.Equals(client.ClientRefId) && x.UserId.Equals(model.ReferToId));
        if (checkIfAccepted != null)
        {
            return true;
        }
        // The copy keeps the source's ClientRefId and Created_at, and the duplicate check above
        // matches on ClientRefId. Null strings become empty.
        var newClient = new Customer
        {
            AddressLine1 = client.AddressLine1 ?? string.Empty,
            AddressLine2 = client.AddressLine2 ?? string.Empty,
            CountryCode = client.CountryCode ?? string.Empty,
            Email = client.Email ?? string.Empty,
            Phone = client.Phone ?? string.Empty,
            ClientRefId = client.ClientRefId ?? string.Empty,
            Created_at = client.Created_at,
            CommunicationChannels = client.CommunicationChannels,
            Phone2 = client.Phone2 ?? string.Empty,
            CountryCode2 = client.CountryCode2 ?? string.Empty,
            DOB = client.DOB,
            FirstName = client.FirstName ?? string.Empty,
            MiddleName = client.MiddleName ?? string.Empty,
            LastName = client.LastName ?? string.Empty,
            Gender = client.Gender,
            InquiryDate = client.InquiryDate,
            InquiryDetails = client.InquiryDetails ?? string.Empty,
            IPLogging = client.IPLogging,
            Latitude = client.Latitude,
            Longitude = client.Longitude,
            PhoneWithCountryCode = client.PhoneWithCountryCode ?? string.Empty,
            PhoneWithCountryCode2 = client.PhoneWithCountryCode2 ?? string.Empty,
            PreferredContact = client.PreferredContact,
            PreferredLanguage = client.PreferredLanguage,
            PrivacyRegulation = client.PrivacyRegulation,
            ServiceIndustry = client.ServiceIndustry,
            ServiceInquiryInfo = client.ServiceInquiryInfo,
            ServiceInquiryInfoWebsite = client.ServiceInquiryInfoWebsite,
            IsReferred = client.IsReferred,
            UserId = currentUserOrParentId
        };
        UnitOfWork.Client.Add(newClient);
        // Saving the new customer first lets the child rows below reference newClient.Id.
        await UnitOfWork.SaveChangesAsync();
        var serviceSpecialties = client.ServiceSpecialty?.ToList();
        if (serviceSpecialties != null && serviceSpecialties.Any())
        {
            foreach (var serviceSpecialty in serviceSpecialties)
            {
                UnitOfWork.EntitySpecialty.Add(new EntitySpecialty
                {
                    CustomerId = newClient.Id,
                    SpecialtyId = serviceSpecialty.SpecialtyId
                });
            }
        }
        var customerCustomFields = client.CustomerCustomFields?.ToList();
        if (customerCustomFields != null && customerCustomFields.Any())
        {
            foreach (var item in customerCustomFields)
            {
                // Each copied value gets its own new CustomFields definition owned by the new
                // user, so every acceptance adds field definitions for that user. A value whose
                // definition did not load is skipped.
                var customFields = item.CustomFields;
                if (customFields != null)
                {
                    var cfModel = new CustomFields
                    {
                        Name = customFields.Name,
                        Type = customFields.Type,
                        UserId = currentUserOrParentId,
                        OrderNo = customFields.OrderNo,
                        TargetType = customFields.TargetType,
                        IsRequired = customFields.IsRequired
                    };
                    UnitOfWork.CustomFields.Add(cfModel);
                    // Saved straight away so that cfModel.Id is set before the value row points to
                    // it.
                    await UnitOfWork.SaveChangesAsync();
                    var customerCF = new CustomerCustomFields
                    {
                        ClientId = newClient.Id,
                        CustomFieldsId = cfModel.Id,
                        Value = item.Value
                    };
                    UnitOfWork.CustomerCustomFields.Add(customerCF);
                    await UnitOfWork.SaveChangesAsync();
                }

            }
        }

        if (client.Notes?.Any() ?? false)
        {
            foreach (var note in client.Notes)
            {
                // Only public notes are copied, and each keeps its original CreatedById.
                if (note.NoteType == (int)Constants.NoteType.Public)
                {
                    UnitOfWork.Notes.Add(new Models.DB.Notes
                    {
                        CustomerId = newClient.Id,
                        Note = note.Note,
                        NoteType = note.NoteType,
                        UserId = currentUserOrParentId,
                        CreatedById = note.CreatedById
                    });
                }
            }
        }
        if (client.Materials?.Any() ?? false)
        {
            foreach (var material in client.Materials)
            {
                // Materials are copied as new records that point to the same Path.
                UnitOfWork.Materials.Add(new Models.DB.Materials
                {
                    CustomerId = newClient.Id,
                    Path = material.Path,
                    UserId = currentUserOrParentId,
                    CreatedBy = material.CreatedBy,
                    Name = material.Name,
                    FileExtension = material.FileExtension
                });
            }
        }
        var customerTrails = client.Trails?.ToList();
        if (customerTrails != null && customerTrails.Any())
        {
            foreach (var item in customerTrails)
            {
                // Trail entries are copied with their dates, people, type and status unchanged.
                UnitOfWork.Trail.Add(new Trail
                {
                    CustomerId = newClient.Id,
                    Notes = item.Notes,
                    ChangedById = item.ChangedById,
                    Comments = item.Comments,
                    Date = item.Date,
                    ReferById = item.ReferById,
                    ReferToId = item.ReferToId,
                    Type = item.Type,
                    Title = item.Title,
                    Status = item.Status,
                });
            }
        }
        // Commits whatever is still pending, such as notes, materials and trail rows; its result
        // is the method's result.
        return await UnitOfWork.SaveChangesAsync();
    }
    #endregion
}
