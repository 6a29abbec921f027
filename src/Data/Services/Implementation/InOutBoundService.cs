/*
 * Manages customer referrals stored as InOutBound rows, from creation through listing, status
 * changes, escalation and expiry. Add writes one row per chosen target under a shared GroupId and
 * sets each row's starting status through GetStatusOnReferralPathType, so a group's rows can then
 * be read back as a unit by Reinitiate, GetCustomerReferralsDetails,
 * GetReferByGroupIdForProceeding and the timed methods. Inbound views filter on ReferToId and
 * outbound views on ReferById; both page newest first and then decorate the mapped DTOs with
 * category, tenant and timezone data. ChangeStatus is the central state transition: it validates
 * the requested status against the direction, updates the row, and then calls the private helpers
 * that promote, advance or cancel the other rows of the same group. All database work goes through
 * the shared UnitOfWork from BaseService, and changes are written when SaveChangesAsync is called.
 */
using Data.Services.Contract;
using Data.Utility.Constants;
using Data.Utility.Helpers;
using Data.Services.BaseServices;
using Data.Utility.EnumModels;

using Models;
using Models.DB;
using Models.DB.Clients;
using Models.DB.CategoriesSpecialty;
using Models.DB.Customers;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.Clients;
using Models.Dto.User;
using Models.VM;

using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using AutoMapper;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Reads and writes through the UnitOfWork and Mapper inherited from BaseService; the two
    /// injected services handle audit trail entries and customer creation on acceptance.
    /// </summary>
    public class ReferService : BaseService, IReferService
    {
        /// <summary>
        /// Writes the audit trail entries that record a referral or an assignment.
        /// </summary>
        private readonly ITrailService _trailService;
        /// <summary>
        /// Called only from ChangeStatus, when an inbound referral is accepted.
        /// </summary>
        private readonly ICustomerService _customerService;

        /// <summary>
        /// Both dependencies are stored as given; the base constructor takes no arguments.
        /// </summary>
        public ReferService(
            ITrailService trailService,
            ICustomerService customerService) : base()
        {
            _trailService = trailService;
            _customerService = customerService;
        }

        /// <summary>
        /// Returns (result, groupId, whether a single referral row was chosen, that row's Id or 0).
        /// Throws when the customer does not exist or is already referred, so a customer can have
        /// only one active referral group at a time.
        /// </summary>
        public async Task<(bool, Guid, bool, long)> Add(CustomerReferVM vm, string userId, 
            string createdBy, Guid tenantId)
        {
            // The customer is tracked here, so setting IsReferred later in this method takes
            // effect with the next save on the unit of work.
            var customer = await UnitOfWork.Client.Get(x => x.Id == vm.CustomerId);

            if (customer == null)
            {
                throw new Exception("Customer is not exist");
            }

            if (customer.IsReferred)
            {
                throw new Exception("Customer is already referred");
            }

            // Every row created by this call shares this GroupId, which is how the other methods
            // later find the rows of one referral again.
            var groupId = Guid.NewGuid();
            var result = false;
            long referralId = 0;
            // Holds the row whose Id is returned and which the trail describes; it stays null when
            // no single target can be picked, for example a Driven path sent to several targets.
            InOutBound? singleReferralData = null;

            // Each entry is either a network with service providers, which gives one row per
            // provider, or a plain entity, which gives one row for the entity itself.
            if(vm.EntitiesIdAddress?.Any() == true)
            {   
                // Counts the top-level entries; the entity branch uses it to decide between single
                // and multiple targets.
                var anyMoreThanOneReferTo = vm.EntitiesIdAddress.Count() > 1;
                foreach (var (entityAddress, parentIndex) in vm.EntitiesIdAddress.Select((val, i) => (val, i)))
                {
                    if (entityAddress.ServiceProviders?.Any() == true)
                    {
                        // Inside a network the provider count, not the entity count, decides the
                        // status, so one network with three providers is treated as a multiple
                        // referral.
                        var anyMoreThanOneProvider = entityAddress.ServiceProviders.Count() > 1;
                        foreach (var (serviceProvider, childIndex) in entityAddress.ServiceProviders.Select((val, i) => (val, i)))
                        {
                            // Example: Defined path with three providers gives childIndex 0
                            // Pending and 1 and 2 AssignedToAdmin; Driven path with three
                            // providers gives AssignedToAdmin for all three.
                            var status = GetStatusOnReferralPathType(anyMoreThanOneProvider,
                                vm.PathType,
                                childIndex);

                            var providerReferral = new InOutBound
                            {
                                CustomerId = vm.CustomerId,
                                ReferById = userId,
                                ReferToId = serviceProvider.Id,
                                ReferToAddressId = serviceProvider.AddressId,
                                CustomerNotes = vm.CustomerNotes,
                                Notes = vm.Notes,
                                GroupId = groupId,
                                Status = status,
                                CreatedById = createdBy,
                                ParentEntityId = entityAddress.Id, // NetworkId
                                TenantId = tenantId,
                                PathOrder = serviceProvider.PathOrder,
                                PathType = vm.PathType
                            };
                            UnitOfWork.InOutBound.Add(providerReferral);

                            // The row is picked when the network has one provider, or on a Defined
                            // path under the first network; because this runs for each provider,
                            // under that network the last provider processed is the one kept.
                            if (!anyMoreThanOneProvider || (vm.PathType == (int)ReferralPathType.Defined && parentIndex == 0))
                            {
                                singleReferralData = providerReferral;
                            }
                        }
                        // A network entry with providers never also gets a row for the network
                        // itself.
                        continue;
                    }

                    // Same status rule as for providers, but keyed on the number of top-level
                    // entries and the entry's position.
                    var entityStatus = GetStatusOnReferralPathType(anyMoreThanOneReferTo,
                                vm.PathType,
                                parentIndex);

                    var entityReferral = new InOutBound
                    {
                        CustomerId = vm.CustomerId,
                        ReferById = userId,
                        ReferToId = entityAddress.Id,
                        ReferToAddressId = entityAddress.AddressId,
                        CustomerNotes = vm.CustomerNotes,
                        Notes = vm.Notes,
                        GroupId = groupId,
                        Status = entityStatus,
                        CreatedById = createdBy,
                        TenantId = tenantId,
                        PathOrder = entityAddress.PathOrder,
                        PathType = vm.PathType,
                    };
                    UnitOfWork.InOutBound.Add(entityReferral);

                    // This checks if the referral is single and we need to send notification from SignalR
                    if (!anyMoreThanOneReferTo || (vm.PathType == (int)ReferralPathType.Defined && parentIndex == 0))
                    {
                        singleReferralData = entityReferral;
                    }
                }


                // The trail and the IsReferred flag are written only when a single target row was
                // chosen; otherwise the final save below covers the new rows.
                if (singleReferralData != null)
                {
                    // Loads the target's user entity to put its name in the trail text; a missing
                    // entity leaves the name blank rather than failing.
                    var refferToEntity = await UnitOfWork
                        .UserEntity.GetQueryable(x => x.EntityId.Equals(singleReferralData.ReferToId))
                        .Include(x => x.Entity)
                        .FirstOrDefaultAsync();

                    var refferToName = (refferToEntity?.Entity?.FirstName) + " "
                                   + (refferToEntity?.Entity?.LastName ?? string.Empty);

                    var customerName = (customer?.FirstName) + " "
                                   + (customer?.LastName ?? string.Empty);
                    if (customer != null)
                    {
                        customer.IsReferred = true;
                    }

                    // The referring user's name is looked up only for the trail text.
                    var user = await UnitOfWork.User.Get(x => x.Id.Equals(userId));
                    var admin = user?.FirstName + " " + (user?.LastName ?? string.Empty);
                    var trailNote = $"{customerName} has been referred by {admin} to the network '{refferToName}'";

                    Trail singleEntittyTrail = new Trail
                    {
                        Title = "Customer Referred",
                        CustomerId = vm.CustomerId,
                        ReferById = userId,
                        ReferToId = refferToEntity?.EntityId,
                        Type = (int)TrailTypes.Refer,
                        Comments = trailNote,
                        Notes = vm.Notes,
                        Status = (int)TrailStatus.Manual
                    };
                    await _trailService.Add(singleEntittyTrail);
                    // Setting result here makes the method skip the final SaveChangesAsync call
                    // below.
                    result = true;
                }
            }

            // Runs whether or not entity rows were created, so one group can hold both entity rows
            // and an admin row. The first element is compared with the literal strings "null" and
            // "undefined" as well as checked for presence.
            if (vm.AdminId?.Any() == true && 
                        (vm.AdminId != null && 
                        !vm.AdminId[0].Equals("null") && 
                        !vm.AdminId[0].Equals("undefined")))
            {
                // This function is not for tenant admin referral
                // when tenant admin want to take service for an employee
                // This is for when a customer want to refer to admin
                InOutBound referToAdmin = new InOutBound
                {
                    CustomerId = vm.CustomerId,
                    ReferById = userId,
                    ReferToId = vm.AdminId[0],
                    CustomerNotes = vm.CustomerNotes,
                    Notes = vm.Notes,
                    GroupId = groupId,
                    Status = (int)BoundStatus.Pending,
                    CreatedById = createdBy,
                    TenantId = tenantId
                };
                UnitOfWork.InOutBound.Add(referToAdmin);

                var referToId = vm.AdminId[0];
                // Looks up the admin's user entity only to build the trail text; if none exists
                // the name stays blank.
                var referToAdminEntity = await UnitOfWork
                        .UserEntity.GetQueryable(x => x.EntityId.Equals(referToId))
                        .Include(x => x.Entity)
                        .FirstOrDefaultAsync();

                var refferToName = (referToAdminEntity?.Entity?.FirstName) + " "
                                  + (referToAdminEntity?.Entity?.LastName ?? string.Empty);

                var user = await UnitOfWork.User.Get(x => x.Id.Equals(userId));
                var admin = (user?.FirstName) + " " + (user?.LastName ?? string.Empty);
                var customerName = (customer?.FirstName) + " "
                                   + (customer?.LastName ?? string.Empty);
                if (customer != null)
                {
                    customer.IsReferred = true;
                }

                var trailNote = $"{customerName} has been referred by {admin} to the network '{refferToName}'";

                Trail trail = new Trail
                {
                    Title = "Customer Referred",
                    CustomerId = vm.CustomerId,
                    ReferById = userId,
                    ReferToId = vm.AdminId[0],
                    Type = (int)TrailTypes.Refer,
                    Comments = trailNote,
                    Notes = vm.Notes,
                    Status = (int)TrailStatus.Manual
                };
                await _trailService.Add(trail);
                result = true;
                // Overwrites any row picked in the entity branch, so when both branches run the
                // admin row's Id is the one returned.
                singleReferralData = referToAdmin;
            }

            // Reached only when neither branch wrote a trail, for example a Driven path to several
            // entities; IsReferred is set and all pending rows are saved in one call.
            if (!result)
            {   
                if (customer != null && vm.EntitiesIdAddress?.Any() == true)
                {
                    customer.IsReferred = true;
                }
                result = await UnitOfWork.SaveChangesAsync();
            }

            if(singleReferralData != null)
            {
                // Reads the Id from the chosen row as it stands at this point.
                referralId = singleReferralData.Id;
            }

            return (result, groupId, singleReferralData != null, referralId);
        }

        #region (Get Single Referral Service)

        /// <summary>
        /// Rebuilds the CustomerReferVM that Add would take, from the rows stored under groupId, so
        /// a referral can be sent again; returns null for an unknown group.
        /// </summary>
        public async Task<CustomerReferVM?> Reinitiate(Guid groupId, string adminId)
        {
            var groupReferrals = await UnitOfWork.InOutBound.GetAll(x => x.GroupId.Equals(groupId));

            if (!groupReferrals.Any())
            {
                return null;
            }

            // The header fields are copied to every row in Add, so the first row is enough.
            var customerId = groupReferrals.Select(x => x.CustomerId).FirstOrDefault();
            var customerNotes = groupReferrals.Select(x => x.CustomerNotes).FirstOrDefault();
            var notes = groupReferrals.Select(x => x.Notes).FirstOrDefault();
            var pathType = groupReferrals.Select(x => x.PathType).FirstOrDefault();
            var result = new CustomerReferVM
            {
                CustomerId = customerId,
                CustomerNotes = customerNotes,
                Notes = notes,
                PathType = pathType
            };

            // When any row targets the given admin, only AdminId is filled and the entity rows of
            // the group are left out.
            if (groupReferrals.Any(x => x.ReferToId.Equals(adminId)))
            {
                result.AdminId = [adminId];
            }
            else
            {
                var enitites = new List<CustomerReferEntityAddressDto>();
                // Groups rows by ParentEntityId: a non-null key stands for a network whose rows
                // are its providers, a null key collects the rows that were plain entities.
                foreach (var obj in groupReferrals.GroupBy(x => x.ParentEntityId))
                {
                    if (obj.Key != null)
                    {
                        var serList = obj.Select(x => x).ToArray();
                        // Only the network Id is set here; its AddressId and PathOrder are not
                        // stored on the rows and stay at their defaults.
                        var parentObj = new CustomerReferEntityAddressDto { Id = obj.Key };

                        var ser = new List<CustomerReferServiceProviderAddressDto>();
                        if (serList.Any())
                        {
                            foreach (var ob in serList)
                            {
                                var getObj = new CustomerReferServiceProviderAddressDto
                                {
                                    AddressId = ob.ReferToAddressId,
                                    Id = ob.ReferToId,
                                    PathOrder = ob.PathOrder
                                };
                                ser.Add(getObj);
                            }
                            parentObj.ServiceProviders = ser.ToArray();
                        }
                        enitites.Add(parentObj);
                    }
                    else
                    {
                        // Every row with no parent becomes its own top-level entry, mirroring the
                        // entity branch of Add.
                        var parentObjList = obj.Select(x => x).ToArray();
                        if (parentObjList!= null && parentObjList.Any())
                        {
                            foreach (var ob in parentObjList)
                            {
                                var getObj = new CustomerReferEntityAddressDto
                                {
                                    AddressId = ob.ReferToAddressId,
                                    Id = ob.ReferToId,
                                    PathOrder = ob.PathOrder
                                };
                                enitites.Add(getObj);
                            }
                        }
                    }
                }
                result.EntitiesIdAddress = enitites.ToArray();
            }

            return result;
        }

        /// <summary>
        /// Flags every row of the group as reinitiated and saves once; an unknown group does
        /// nothing.
        /// </summary>
        public async Task MarkDoneReinitiated(Guid groupId)
        {
            var groupReferrals = await UnitOfWork.InOutBound.
                GetAll(x => x.GroupId.Equals(groupId));
            if (!groupReferrals.Any())
            {
                return;
            }

            foreach (var obj in groupReferrals)
            {
                obj.IsReinitiate = true;
            }

            await UnitOfWork.SaveChangesAsync();
        }

        #endregion

        /// <summary>
        /// The query is built once and each property below runs as its own count against the
        /// database, so the numbers come from separate round trips. A null date leaves that side of
        /// the range open; both bounds are inclusive.
        /// </summary>
        public ReferralInboundKPIsDto GetInboundKPIs(string userId, DateTime? fromDate, DateTime? toDate)
        {
            // Base Query: Exclude statuses 4 (Cancelled by admin) and 5 (Assigned to admin) and filter by date range
            var query = UnitOfWork.InOutBound.GetQueryable(x =>
                x.Status != (int)BoundStatus.CancelledByAdmin && // Exclude status 4
                x.Status != (int)BoundStatus.AssignedToAdmin &&      // Exclude status 5
                x.ReferToId.Equals(userId) &&            // Filter for inbound referrals targeted at this user
                ((fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate)) // Filter by date range
            );

            // Construct the KPI DTO
            var kpiDto = new ReferralInboundKPIsDto
            {
                // Total Referrals
                TotalCount = query.Count(),

                // Pending Referrals (Status = 3)
                PendingReferrals = query.Count(x => x.Status == (int)BoundStatus.Pending),

                // Acceptance Rate (Status = 1)
                AcceptanceRate = query.Count(x => x.Status == (int)BoundStatus.Accepted),

                // Escalated Referrals (Status = 12)
                EscalatedReferrals = query.Count(x => x.Status == (int)BoundStatus.Expired),

                // Service Completed (Status = 10)
                ServiceCompleted = query.Count(x => x.Status == (int)BoundStatus.Completed),

                ServiceCompletedPercentage = query.Where(x => x.Status == (int)BoundStatus.Completed)
                       .Any() ? query.Where(x => x.Status == (int)BoundStatus.Completed)
                       .Count() * 100.0 / query.Count() : 0
            };

            return kpiDto;
        }


        /// <summary>
        /// Returns one page of referrals targeted at userId, newest first, with status, category
        /// and tenant details filled in. Pending rows on that page older than 72 hours are switched
        /// to Expired and saved as a side effect.
        /// </summary>
        public async Task<SearchPage?> GetAllInBound(string userId, string adminId, SearchPage search, string timezone)
        {
            // List of BoundStatus values to exclude
            int[] excludedStatuses = { (int)BoundStatus.CancelledByAdmin, (int)BoundStatus.AssignedToAdmin };

            IQueryable<InOutBound> query;


            #region (User Details)

            // userId is the entity's EntityId string, while user.Id below is the user entity's
            // numeric key that AssignToId refers to.
            var user = await UnitOfWork.UserEntity.Get(x => x.EntityId == userId);

            // A service provider sees rows that are unassigned or assigned to it; any other caller
            // sees every row referred to it. Cancelled and escalated rows are hidden in both
            // cases.
            if(user != null && user.EntityType == (int)EntityTypes.ServiceProvider)
            {
                query = UnitOfWork.InOutBound.GetQueryable(x => !excludedStatuses.Contains(x.Status) &&
                    (x.AssignToId == null || x.AssignToId.Equals(user.Id)) && 
                    x.ReferToId.Equals(userId))
                    .Include(x => x.Customer)
                    .Include(x => x.ReferBy)
                    .AsQueryable()
                    .Include(x => x.ReferTo);
            }
            else
            {
                query = UnitOfWork.InOutBound.GetQueryable(x => !excludedStatuses.Contains(x.Status) && 
                    x.ReferToId.Equals(userId))
                    .Include(x => x.Customer)
                    .Include(x => x.ReferBy)
                    .AsQueryable()
                    .Include(x => x.ReferTo);
            }

            #endregion

            #region (Filter)

            // The term is lowercased once and compared with lowercased columns, so matching
            // ignores case. FilterBy values other than 1 to 4 apply no filter.
            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                var lowerSearchTerm = search.SearchTerm.ToLower();
                switch (search.FilterBy)
                {
                    case 1: // Customer
                        query = query.Where(x => x.Customer != null &&
                            (x.Customer.FirstName.ToLower().Contains(lowerSearchTerm) ||
                            x.Customer.FirstName.ToLower().Contains(lowerSearchTerm) ||
                            (x.Customer.LastName != null && x.Customer.LastName.ToLower().Contains(search.SearchTerm.ToLower()))));
                        break;

                    case 2: // Referring Doctor
                        query = query.Where(x => x.ReferBy != null &&
                            (x.ReferBy.FirstName.ToLower().Contains(lowerSearchTerm) ||
                            (x.ReferBy.LastName != null && x.ReferBy.LastName.ToLower().Contains(lowerSearchTerm)))); ;
                        break;

                    case 3: // Speciality
                        // Speciality filter: loads the referrer ids of the whole current result
                        // into memory, finds categories whose name contains the term, and keeps
                        // only rows whose referrer has one of those categories. If the query has
                        // no rows, no filter is added.
                        var userEntitesIds = query.Select(x => x.ReferById).ToList();
                        if (userEntitesIds?.Any() == true)
                        {
                            var allCat = await UnitOfWork.Category.GetAll(x => x.Name.ToLower().Contains(lowerSearchTerm));
                            var catId = allCat.Select(x => x.Id).ToArray();
                            var allUserEntities = await UnitOfWork.UserEntity.GetAll(x 
                                => catId.Contains(x.CategoryId) && userEntitesIds.Contains(x.EntityId));
                            userEntitesIds = allUserEntities.Select(x => x.EntityId).ToList();

                            query = query.Where(x => userEntitesIds.Contains(x.ReferById));
                        }
                        break;

                    case 4: // Customer Notes
                        query = query.Where(x => x.CustomerNotes != null && 
                        (x.CustomerNotes.ToLower().Contains(search.SearchTerm.ToLower()) ||
                        x.CustomerNotes.ToLower().Contains(search.SearchTerm.ToLower())));
                        break;
                }               
            }
            #endregion

            #region (Fetch data)

            // Example: CurrentPage 3 and PageSize 10 skips 20 rows and takes the next 10.
            var allInBound = await query
                            .OrderByDescending(x => x.Created_at)
                            .Skip((search.CurrentPage - 1) * search.PageSize)
                            .Take(search.PageSize)
                            .ToListAsync();

            // Handle Referral more than 72 hours
            var expiredReferrals = allInBound.Where(x => x.Status == (int)BoundStatus.Pending && x.Created_at.AddHours(72) < DateTime.UtcNow)
                    .ToArray();

            foreach (var obj in expiredReferrals)
            {
                obj.Status = (int)BoundStatus.Expired;
            }
            if(expiredReferrals.Any())
            {
                await UnitOfWork.SaveChangesAsync();
            }

            // Counts run after the expiry save; Expired is not an excluded status, so the total is
            // the same either way. Example: 21 rows with PageSize 10 gives TotalPages 3, and page
            // 2 has both next and previous.
            var totalEntitiesCount = query.Count();
            search.TotalCount = totalEntitiesCount;
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            var resultList = Mapper.Map<List<InOutBoundDto>>(allInBound);

            // One query per row to resolve the assigned user entity's name; rows with no match get
            // an empty string.
            foreach (var item in resultList)
            {
                item.AssignToName = await UnitOfWork
                    .UserEntity.GetQueryable(x => x.Id == item.AssignToId)
                    .Include(x => x.Entity)
                    .Select(x => x.Entity != null ? $"{x.Entity.FirstName ?? ""} {x.Entity.LastName ?? ""}".Trim() : "")
                    .FirstOrDefaultAsync() ?? "";
            }

            // Loads the referrers' user entities once, with their categories, to avoid a query per
            // row in the loop below.
            var entityIds = resultList.Select(x => x.ReferById).ToList();
            var entities = await UnitOfWork.UserEntity.GetQueryable(x => entityIds.Contains(x.EntityId)).Include(x => x.Category).ToListAsync();
            // Both queries read the admin's tenant; the first gives address and coordinates, the
            // second the tenant name.
            var tenant = await UnitOfWork
                            .User.GetQueryable(x => x.Id.Equals(adminId))
                            .Select(x => x.Tenant)
                            .FirstOrDefaultAsync();

            var adminWithtenant = await UnitOfWork.User
                            .GetQueryable(x => x.Id.Equals(adminId))
                            .Include(x => x.Tenant)
                            .FirstOrDefaultAsync();

            foreach (var item in resultList)
            {
                // Rows whose referrer could not be loaded keep their raw Created_at and get no
                // status model or category.
                if (item.ReferBy != null)
                {
                    // When the admin made the referral, the tenant name is shown in place of the
                    // admin's personal name.
                    if (adminWithtenant != null && adminWithtenant.Tenant != null && item.ReferById.Equals(adminId))
                    {
                        item.ReferBy.FirstName = adminWithtenant.Tenant.Name;
                        item.ReferBy.LastName = string.Empty;
                    }

                    if (item.ReferToId.Equals(adminId) && tenant != null)
                    {
                        // Index -1 is the same marker GetReferByGroupIdForProceeding uses to
                        // choose an entity's main address.
                        item.ReferToAddress = new EntityAddressDto
                        {
                            AddressLine1 = tenant.Address,
                            Latitude = tenant.Latitude,
                            Longitude = tenant.Longitude,
                            AddressLine2 = null,
                            Index = -1
                        };
                    }

                    // Conversion to the caller's timezone is done after paging, so paging and
                    // sorting in the database still use the stored values.
                    item.Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, timezone);
                    item.EnumStatusModel = new EnumStatusModel((BoundStatus)item.Status);
                    var category = entities
                            .Where(x => x.EntityId.Equals(item.ReferById))
                            .Select(x => x.Category)
                            .FirstOrDefault();
                    if (item.ReferBy != null)
                    {
                        if (category != null)
                        {
                            item.ReferBy.Category = Mapper.Map<CategoryDto>(category);
                        }
                        else if (item.ReferById.Equals(adminId))
                        {
                            item.ReferBy.Category = new CategoryDto
                            {
                                Name = "Admin",
                                Color = ColorConstant.AdminColor
                            };
                        }
                    }

                }
            }

            // Sorted again in memory because rows are built one by one; the order matches the
            // database order.
            search.Data = resultList.OrderByDescending(x => x.Created_at).ToList();
            #endregion

            return search;
        }

        /// <summary>
        /// Excludes Accepted and AssignedToAdmin, a different set from the statuses hidden by
        /// GetAllInBound.
        /// </summary>
        public int CountInBound(string userId)
        {
            var query = UnitOfWork.InOutBound
                .GetQueryable(x => x.ReferToId.Equals(userId))
                .Where(x => x.Status != (int)BoundStatus.Accepted && 
                x.Status != (int)BoundStatus.AssignedToAdmin);

            return query.Count();
        }

        /// <summary>
        /// Works like GetInboundKPIs but over rows the user referred, and only CancelledByAdmin is
        /// excluded, so escalated rows count in the total.
        /// </summary>
        public ReferralOutboundKPIsDto GetOutboundKPIs(string userId, DateTime? fromDate, DateTime? toDate)
        {   
            // Base Query: Exclude statuses 4 (Cancelled by admin) and filter by date range
            var query = UnitOfWork.InOutBound.GetQueryable(x =>
                x.Status != (int)BoundStatus.CancelledByAdmin && // Exclude status 4
                x.ReferById.Equals(userId) && 
                ((fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate))
            );

            // Construct the KPI DTO
            var kpiDto = new ReferralOutboundKPIsDto
            {
                // Total Referrals
                TotalCount = query.Count(),

                // Pending Referrals (Status = 3)
                PendingReferrals = query.Count(x => x.Status == (int)BoundStatus.Pending),

                // Pending Connection (Status = 6)
                PendingConnection = query.Count(x => x.Status == (int)BoundStatus.PendingConnection),

                // Late Acceptance (AcceptanceDate > Date Created + 48 hrs) and (Status = 1)
                LateAcceptance = query.Count(x => x.AcceptanceDate != null
                                && x.AcceptanceDate > x.Created_at.AddHours(48) && x.Status == (int)BoundStatus.Accepted),

                // Acceptance Rate (Status = 1)
                AcceptanceRate = query.Count(x => x.Status == (int)BoundStatus.Accepted),

                // Escalated Referrals (Status = 12)
                EscalatedReferrals = query.Count(x => x.Status == (int)BoundStatus.Expired),

                // Service Completed (Status = 10)
                ServiceCompletedCount = query.Count(x => x.Status == (int)BoundStatus.Completed),

                ServiceCompletedPercentage = query.Where(x => x.Status == (int)BoundStatus.Completed)
                       .Any() ? query.Where(x => x.Status == (int)BoundStatus.Completed)
                       .Count() * 100.0 / query.Count() : 0
            };

            return kpiDto;
        }
        /// <summary>
        /// Returns one page of referrals made by userId, restricted to customers listed as that
        /// user's clients. With customerId set, Data holds only the newest row of the page.
        /// </summary>
        public async Task<SearchPage?> GetAllOutBound(string userId, string adminId, SearchPage search, string timezone, Guid? customerId)
        {
            #region (Query)

            // Client ids are loaded into memory and passed to the query as a list, so the query
            // contains one value per client of the user.
            var allClients = await UnitOfWork.Client.GetAll(x => x.UserId.Equals(userId));

            var clientIds = allClients.Select(x => x.Id).ToList();

            // List of BoundStatus values to exclude
            var outboundExcludeStatuses = new[] { (int)BoundStatus.CancelledByAdmin, (int)BoundStatus.AssignedToAdmin };

            IQueryable<InOutBound> query = UnitOfWork.InOutBound.GetQueryable(x => !outboundExcludeStatuses.Contains(x.Status) && x.ReferById.Equals(userId))
                            .Include(x => x.Customer)
                            .Include(x => x.ReferBy)
                            .AsQueryable()
                            .Include(x => x.ReferTo);

            if (customerId.HasValue)
            {
                query = query.Where(x => x.CustomerId.Equals(customerId));
            }

            // Rows for customers that are not among the user's clients are left out even though
            // the user made the referral.
            var clientReferralsQuery = query.Where(x => clientIds.Contains(x.CustomerId));
            #endregion

            #region (Filter)

            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                var isDateValid = DateTime.TryParse(search.SearchTerm, out var searchDate);

                clientReferralsQuery = await ApplyFilter(clientReferralsQuery, search, isDateValid, searchDate);
            }
            #endregion

            #region (Fetch Data)
            // Newest first, using the same paging arithmetic as the inbound list.
            var allOutbound = await FetchPagedData(clientReferralsQuery, search);

            var resultList = Mapper.Map<List<InOutBoundDto>>(allOutbound);
            // Here the category comes from the target's user entity, since in the outbound view
            // the target is the party of interest.
            var entityIds = resultList.Select(x => x.ReferToId).ToList();
            var entities = await UnitOfWork.UserEntity
                    .GetQueryable(x => entityIds.Contains(x.EntityId)).Include(x => x.Category).ToListAsync();

            var tenant = await UnitOfWork
                            .User.GetQueryable(x => x.Id.Equals(adminId))
                            .Select(x => x.Tenant)
                            .FirstOrDefaultAsync();
            
            var adminWithtenant = await UnitOfWork.User
                            .GetQueryable(x => x.Id.Equals(adminId))
                            .Include(x => x.Tenant)
                            .FirstOrDefaultAsync();

            foreach (var item in resultList)
            {
                if(item.ReferTo != null)
                {
                    // Rows referred to the admin show the tenant name and address in place of the
                    // admin's own details.
                    if (adminWithtenant != null && adminWithtenant.Tenant != null && item.ReferToId.Equals(adminId))
                    {
                        item.ReferTo.FirstName = adminWithtenant.Tenant.Name;
                        item.ReferTo.LastName = string.Empty;
                    }

                    if (item.ReferToId.Equals(adminId) && tenant != null)
                    {
                        item.ReferToAddress = new EntityAddressDto
                        {
                            AddressLine1 = tenant.Address,
                            Latitude = tenant.Latitude,
                            Longitude = tenant.Longitude,
                            AddressLine2 = null,
                            Index = -1
                        };
                    }
                    // As in the inbound list, only rows whose target was loaded get the timezone
                    // conversion, status model and category.
                    item.Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, timezone);
                    item.EnumStatusModel = new EnumStatusModel((BoundStatus)item.Status);
                    var category = entities
                            .Where(x => x.EntityId.Equals(item.ReferToId))
                            .Select(x => x.Category)
                            .FirstOrDefault();

                    if (item.ReferTo != null)
                    {
                        if (category != null)
                        {
                            item.ReferTo.Category = Mapper.Map<CategoryDto>(category);
                        }
                        else if (item.ReferToId.Equals(adminId))
                        {
                            item.ReferTo.Category = new CategoryDto
                            {
                                Name = "Admin",
                                Color = ColorConstant.AdminColor
                            };
                        }
                    }
                }
            }

            // TotalCount reflects all matching rows even when a customerId limits Data to a single
            // entry.
            var totalEntitiesCount = clientReferralsQuery.Count();
            search.TotalCount = totalEntitiesCount;
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            if (customerId.HasValue)
            {
                // The newest row of the current page is returned, so with a later CurrentPage this
                // can be an empty list.
                var result = resultList.OrderByDescending(x => x.Created_at).FirstOrDefault();
                search.Data = result == null
                    ? new List<InOutBoundDto>()
                    : new List<InOutBoundDto>()
                    {
                        result
                    };
            }
            else
            {
                search.Data = resultList.OrderByDescending(x => x.Created_at).ToList();
            }

            #endregion

            return search;
        }

        /// <summary>
        /// Counts every referral made by the user with no status excluded.
        /// </summary>
        public int CountOutBound(string userId)
        {
            var query = UnitOfWork.InOutBound
                  .GetQueryable(x => x.ReferById.Equals(userId));
            return query.Count();
        }

        /// <summary>
        /// Changes a referral's status for the caller and runs the effects of that status on the
        /// rest of the group; returns true with the group's id, or throws on bad input or when no
        /// row is found.
        /// </summary>
        public async Task<(bool, Guid)> ChangeStatus(IOBoundStatusVM vm, string userId)
        {
            // An outbound caller, the referrer, may only cancel. An inbound caller, the target,
            // may set any defined status except CancelledByAdmin. Other BoundType values pass here
            // and are checked by the Enum.IsDefined test further down.
            if (vm.BoundType == (int)BoundType.OutBound)
            {
                if(!Enum.IsDefined(typeof(BoundStatus), vm.Status) || 
                    vm.Status != (int)BoundStatus.CancelledByAdmin)
                {
                    throw new Exception(ExceptionErrors.InvalidInputData);
                }
            }
            else if (vm.BoundType == (int)BoundType.InBound)
            {
                if(!Enum.IsDefined(typeof(BoundStatus), vm.Status) || 
                    vm.Status == (int)BoundStatus.CancelledByAdmin)
                {
                    throw new Exception(ExceptionErrors.InvalidInputData);
                }
            }

            // The caller's numeric user entity key; it stays null when the caller has no user
            // entity and then matches only unassigned rows in the AssignToId filter.
            var entityId = UnitOfWork.UserEntity
                        .GetQueryable(x =>x.EntityId == userId)
                        .FirstOrDefault()?.Id;

            // Customer is included because the negative outcomes below write to data.Customer.
            var query = UnitOfWork.InOutBound.GetQueryable(x => x.Id == vm.Id).Include(x => x.Customer).AsQueryable();
            if (query == null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            if (vm.BoundType == (int)BoundType.OutBound)
            {
                query = query.Where(x => x.ReferById.Equals(userId));
            }
            else if(vm.BoundType == (int)BoundType.InBound)
            {
                // The target is tried first; only if the row is not referred to the caller is it
                // matched as assigned to the caller's user entity.
                var tryForSelf = query.Where(x => x.ReferToId.Equals(userId));
                if (!tryForSelf.Any())
                {
                    query = query.Where(x => x.AssignToId.Equals(entityId));
                }
                else
                {
                    query = tryForSelf;
                }
            }

            var data = query.FirstOrDefault();

            if(data == null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            if (Enum.IsDefined(typeof(BoundStatus), vm.Status))
            {
                data.Status = vm.Status;
            }
            else
            {
                throw new Exception(ExceptionErrors.InvalidInputData);
            }

            data.Updated_at = DateTime.UtcNow;

            // Any rejection or cancellation frees the customer so Add accepts a new referral for
            // them.
            if (vm.Status == (int)BoundStatus.Declined || vm.Status == (int)BoundStatus.CancelledByDoctor ||
                vm.Status == (int)BoundStatus.CancelledByReferringDoctor ||
                vm.Status == (int)BoundStatus.RejectedByAdmin || vm.Status == (int)BoundStatus.CancelledByAdmin)
            {
                data.Customer.IsReferred = false;

                // On an admin cancellation no rejection notes are stored and no other row is
                // promoted; other rejections hand the group to its only remaining escalated row,
                // if there is exactly one.
                if (vm.Status != (int)BoundStatus.CancelledByAdmin)
                {
                    data.RejectionNotes = vm.RejectionNotes;
                    await ReferralProceedToLastOne(data.GroupId);
                }
            }

            // Saves the status, timestamp, notes and customer flag together.
            await UnitOfWork.SaveChangesAsync();

            if (vm.Status == (int)BoundStatus.Accepted)
            {
                // Set after the save above; for Driven paths a save runs again inside
                // ChangeReferralStatusForOtherEntities.
                data.AcceptanceDate = DateTime.UtcNow;

                await _customerService.CreateCustomerOnAcceptInBound(data, userId);
                // On a Driven path the first acceptance wins and every other row in the group is
                // set to CancelledByAdmin.
                if (data.PathType == (int)ReferralPathType.Driven)
                {
                    // Change status to CancelByADMIN for others
                    await ChangeReferralStatusForOtherEntities(data.GroupId, vm.Id);
                }
            }

            // On a Defined path, completing one step makes the row with the next PathOrder
            // Pending.
            if(vm.Status == (int)BoundStatus.Completed && data.PathType == (int)ReferralPathType.Defined)
            {
                await SendRequestToNextDefinedReferral(vm.Id, data.GroupId);
            }

            return (true, data.GroupId);
        }

        /// <summary>
        /// Assigns a service provider owned by adminId to an inbound referral targeted at userId
        /// and returns the result of adding the trail entry; throws when either the provider or the
        /// referral is not found.
        /// </summary>
        public async Task<bool> SetAssignServiceProvider(IOBoundAssignServiceProviderVM vm, string userId, string adminId, string username)
        {
            // LinkEntityId is cast to long and must match a user entity whose UserId is adminId,
            // so only the admin's own providers can be assigned.
            var serviceProvider = await UnitOfWork.UserEntity.GetQueryable(x => 
                                            x.UserId.Equals(adminId) && x.Id.Equals((long)vm.LinkEntityId))
                                            .Include(x => x.Entity)
                                            .FirstOrDefaultAsync();

            if (serviceProvider == null)
            {
                throw new Exception("Service provider is not found");
            }

            var query = UnitOfWork.InOutBound.GetQueryable(x => x.Id == vm.Id && x.ReferToId.Equals(userId)).AsQueryable();
            if (query == null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            var data = query.FirstOrDefault();

            if (data == null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            // After this, GetAllInBound shows the row to that provider, and ChangeStatus accepts
            // the provider through AssignToId.
            data.AssignToId = (long)vm.LinkEntityId;
            data.Updated_at = DateTime.UtcNow;

            // Add trail for status changed
            return await _trailService.Add(new Trail
            {
                Title = "Customer referral status has changed",
                CustomerId = data.CustomerId,
                Notes = "",
                Comments = $"{username} has assigned the service provider {serviceProvider?.Entity?.FirstName ?? string.Empty} " +
                $"{serviceProvider?.Entity?.LastName ?? string.Empty} to this referral.",
                ChangedById = userId,
                Type = (int)TrailTypes.StatusChanged,
                Status = (int)TrailStatus.SetAssignServiceProvider
            });
        }

        /// <summary>
        /// Returns 0 for any BoundType other than OutBound or InBound; no status is excluded.
        /// </summary>
        public int CountIOBoundsOfEntity(string entityId, BoundType boundType)
        {
            int result = 0;
            if (boundType == BoundType.OutBound)
            {
                result = UnitOfWork.InOutBound.GetQueryable(x => x.ReferById.Equals(entityId)).Count();
            }
            else if (boundType == BoundType.InBound)
            {
                result = UnitOfWork.InOutBound.GetQueryable(x => x.ReferToId.Equals(entityId)).Count();
            }
            return result;
        }

        /// <summary>
        /// Returns the customer and target details for a group, leaving out Declined rows. A group
        /// with several rows is answered only when some rows are escalated, and then only those
        /// rows are used; otherwise null is returned.
        /// </summary>
        public async Task<CustomerReferralDto?> GetCustomerReferralsDetails(Guid groupId, string adminId)
        {   
            var groupReferrals = await UnitOfWork.InOutBound
                                            .GetQueryable(x => x.GroupId.Equals(groupId) && x.Status != (int)BoundStatus.Declined)
                                            .Include(x => x.Customer)
                                            .Include(x => x.ReferTo)
                                            .ToListAsync();

            if (!groupReferrals.Any())
            {
                return null;
            }

            // Example: three rows with one Pending and two AssignedToAdmin return the two
            // escalated targets; three Pending rows return null.
            if(groupReferrals.Count > 1)
            {
                var escalatedOne = groupReferrals.Where(x => x.Status == (int)BoundStatus.AssignedToAdmin).ToList();
                if (escalatedOne.Any())
                {
                    groupReferrals = escalatedOne;
                }
                else
                {
                    return null;
                }
            }

            var firstReferral = groupReferrals.First();
            var customer = firstReferral.Customer;
            var customerNotes = firstReferral.CustomerNotes;
            var customerDto = Mapper.Map<CustomerDto>(customer);

            var referralToIds = groupReferrals.Select(x => x.ReferToId).ToList();
            // Targets found as user entities are mapped with their specialties; the rest are
            // looked up as plain users below.
            var entities = await UnitOfWork.UserEntity.GetQueryable(x => referralToIds.Contains(x.EntityId))    
                .Include(ue => ue.EntitySpecialties)  // Include the main collection
                    .ThenInclude(es => es.Specialty)  // Then include the nested Specialty
                .ToListAsync();
            var entitiesIds = entities.Select(x => x.EntityId).ToList();
            var entitiesDto = Mapper.Map<List<UserEntityBasicDetails>>(entities);

            // Targets with no user entity, such as the admin from Add's admin branch, are
            // represented by their tenant's name and address.
            var notEntities = referralToIds.Where(x => !entitiesIds.Contains(x)).ToList();
            var notEntity = await UnitOfWork.User.GetAll(x => notEntities.Contains(x.Id));

            foreach (var ent in notEntity)
            {
                entitiesDto.Add(new UserEntityBasicDetails
                {
                    AddressLine1 = ent?.Tenant?.Address ?? string.Empty,
                    Entity = new UserBasicDetails
                    {
                        FirstName = ent?.Tenant?.Name ?? string.Empty,
                        LastName = string.Empty,
                        Email = ent.Email,
                    }
                });
            }

            return new CustomerReferralDto
            {
                Customer = customerDto,
                ReferralUsers = entitiesDto,
                CustomerNotes = customerNotes
            };
        }

        /// <summary>
        /// For a group with several rows, sets the first row loaded to Pending; no ordering is
        /// applied, so the row chosen depends on the order the query returns. Single-row groups and
        /// unknown groups are left unchanged.
        /// </summary>
        public async Task SendFirstReferralRequestExceed24Hours(Guid groupId)
        {
            var refer = await UnitOfWork.InOutBound.GetQueryable(x => x.GroupId.Equals(groupId))
                .ToListAsync();

            if(!refer.Any())
            {
                return;
            }

            if(refer.Count > 1)
            {
                var inBound = refer.FirstOrDefault();
                if(inBound == null)
                {
                    return;
                }
                inBound.Status = (int)BoundStatus.Pending;
                await UnitOfWork.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Expires a single pending referral once it is at least 72 hours old and clears the
        /// customer's IsReferred flag. Example: a row created 70 hours ago leaves through the early
        /// return and stays Pending.
        /// </summary>
        public async Task ExpiredReferralRequestExceed72Hours(long referralId)
        {
            // Only Pending rows qualify, so a referral already accepted or declined is never
            // expired here.
            var data = await UnitOfWork.InOutBound.GetQueryable(x => x.Id == referralId && x.Status == (int)BoundStatus.Pending)
                .FirstOrDefaultAsync();

            if (data == null)
            {
                return;
            }


            if (data.Created_at.AddHours(72) > DateTime.UtcNow)
            {
                return;
            }
           
            data.Status = (int)BoundStatus.Expired;
            var customer = await UnitOfWork.Client.Get(x => x.Id == data.CustomerId);

            if (customer != null)
            {
                customer.IsReferred = false;
            }
            await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Returns the details needed after a completed referral; any row that is not Completed
        /// gives null.
        /// </summary>
        public async Task<CustomerReferralCompletedDto?> GetCustomerReferralsCompleted(long Id)
        {
            var referral = await UnitOfWork.InOutBound
                                    .GetQueryable(x => x.Id.Equals(Id) && x.Status == (int)BoundStatus.Completed)
                                    .Include(x => x.Customer)
                                    .Include(x => x.ReferTo)
                                    .FirstOrDefaultAsync();
            if (referral == null)
            {
                return null;
            }

            // When the target has no user entity this yields 0, the default for the long key.
            var userEntityId = await UnitOfWork.UserEntity.
                GetQueryable(x => x.EntityId == referral.ReferToId).Select(x => x.Id).FirstOrDefaultAsync();

            return new CustomerReferralCompletedDto
            {
                CustomerId = referral.CustomerId,
                CustomerName = referral.Customer.FirstName + " " + referral.Customer.LastName,
                CustomerEmail = referral.Customer.Email,
                UserEntityId = userEntityId,
                CustomerLanguage = referral.Customer.PreferredLanguage
            };
        }

        /// <summary>
        /// Loads one referral with both parties and the customer, and maps it to InOutBoundDto.
        /// </summary>
        public async Task<InOutBoundDto?> Get(long id)
        {
            var data = await UnitOfWork
                .InOutBound.GetQueryable(x => x.Id == id)
                .Include(x => x.ReferBy)
                .Include(x => x.ReferTo)
                .Include(x => x.Customer)
                .FirstOrDefaultAsync();

            return Mapper.Map<InOutBoundDto>(data);
        }

        /// <summary>
        /// Returns detailed target cards for a group, with the same gating as
        /// GetCustomerReferralsDetails: a group with several rows needs at least one escalated row,
        /// otherwise null. Unlike that method, all rows are used here, including declined ones.
        /// </summary>
        public async Task<List<ReferralEntityDetails>?> GetReferByGroupIdForProceeding(Guid groupId)
        {
            var groupReferrals = await UnitOfWork.InOutBound.
                GetAll(x => x.GroupId.Equals(groupId));

            if (!groupReferrals.Any())
            {
                return null;
            }
            if(groupReferrals.Count() > 1)
            {
                if(!groupReferrals.Any(x => x.Status == (int)BoundStatus.AssignedToAdmin))
                {
                    return null;
                }
            }

            var allReferTo = groupReferrals.Select(x => x.ReferToId).ToList();
            // Entities are loaded with addresses, materials, specialties and category so the
            // mapping below has what it needs.
            var entities = await UnitOfWork.UserEntity.
                GetQueryable(x => allReferTo.Contains(x.EntityId))
                .Include(x => x.Entity)
                .Include(x => x.EntityAddresses)
                .Include(x => x.Materials)
                .Include(x => x.EntitySpecialties)
                .Include(x => x.Category)
                .ToListAsync();

            var userEntityId = entities.Select(x => x.Id).ToList();
            var entityId = entities.Select(x => x.EntityId).ToList();
            var notEntities = allReferTo.Where(x => !entityId.Contains(x)).ToList();
            var notEntity = await UnitOfWork.User.GetQueryable(x => notEntities.Contains(x.Id))
                                .Include(x => x.Tenant)
                                .ToListAsync();

            var dto = new List<ReferralEntityDetails>();
            foreach (var ent in entities)
            {
                var entityDeto = Mapper.Map<ReferralEntityDetails>(ent);
                // The address with Index -1 is taken as the main one; without it the mapped
                // address lines stay as they are.
                var entityAddress = ent.EntityAddresses.Where(x => x.Index == -1).FirstOrDefault();

                if(entityAddress != null)
                {
                    entityDeto.AddressLine1 = entityAddress.AddressLine1;
                    entityDeto.AddressLine2 = entityAddress.AddressLine2;
                }

                dto.Add(entityDeto);
            }

            // Users with no user entity get a card built from their tenant, with zero or empty
            // values for the entity-only fields.
            foreach (var ent in notEntity)
            {
                dto.Add(new ReferralEntityDetails
                {
                    AddressLine1 = ent?.Tenant?.Address ?? string.Empty,
                    CategoryId = 0,
                    CountryCode = string.Empty,
                    LocationId = 0,
                    NetworkId = string.Empty,
                    Phone = ent?.Tenant?.Phone ?? string.Empty,
                    Entity = new UserBasicDetails
                    {
                        FirstName = ent?.Tenant?.Name ?? string.Empty,
                        LastName = string.Empty,
                        Email = ent.Email,
                    }
                });
            }

            // Loads the specialties for all found user entities in one query, then matches them to
            // each card by its Id.
            var allSpeciality = await UnitOfWork.EntitySpecialty.
                GetQueryable(x => x.UserEntityId != null && userEntityId.Contains((long)x.UserEntityId))
                .Include(x => x.Specialty)
                .ToListAsync();

            foreach (var ent in dto)
            {
                var allSpecialityByEntity = allSpeciality.Where(x => x.UserEntityId == ent.Id)
                                                .Select(x => x.Specialty).ToList();

                if(allSpecialityByEntity.Any())
                {
                    ent.Specialty = Mapper.Map<SpecialtyReferralDto[]>(allSpecialityByEntity);
                } 
            }

            return dto;
        }

        /// <summary>
        /// Moves a referral to the given target forward: an escalated row becomes Pending and the
        /// save result is returned; otherwise a trail entry is written and true is returned. Throws
        /// when no matching row exists or the row was cancelled by the admin.
        /// </summary>
        public async Task<bool> ReferralProceed(Guid groupId, string referToId)
        {
            var inbound = await UnitOfWork.InOutBound.
                    GetQueryable(x => x.GroupId.Equals(groupId) && x.ReferToId.Equals(referToId))
                    .Include(x => x.Customer)
                    .Include(x => x.ReferBy)
                    .Include(x => x.ReferTo)
                    .FirstOrDefaultAsync();

            if (inbound == null)
            {
                throw new Exception("Invalid referral request");
            }

            if(inbound.Status == (int)BoundStatus.CancelledByAdmin)
            {
                throw new Exception("Referral request has been canceled");
            }

            // Only this case changes the row's status; for other statuses only the trail is
            // written.
            if (inbound.Status == (int)BoundStatus.AssignedToAdmin)
            {
                inbound.Status = (int)BoundStatus.Pending;
                return await UnitOfWork.SaveChangesAsync();
            }

            string reason = string.Empty;
            var recordStatus = 0;
            var customerName = (inbound?.Customer?.FirstName) + " "
                                   + (inbound?.Customer?.LastName ?? string.Empty);
            var referrerName = (inbound?.ReferBy?.FirstName) + " "
                                   + (inbound?.ReferBy?.LastName ?? string.Empty);
            var refferToName = (inbound?.ReferTo?.FirstName) + " "
                                   + (inbound?.ReferTo?.LastName ?? string.Empty);

            var trailNote = $"{customerName} has been referred by {referrerName} to the network '{refferToName}'";

            // Accepted rows take their reason from Notes and Declined rows from RejectionNotes;
            // for any other status the reason stays empty and the trail status stays 0.
            if (inbound.Status == (int)BoundStatus.Accepted)
            {
                reason = inbound.Notes;
                recordStatus = (int)TrailStatus.Manual;
            }
            else if (inbound.Status == (int)BoundStatus.Declined)
            {
                reason = inbound.RejectionNotes;
                recordStatus = (int)TrailStatus.Manual;
            }

            Trail trail = new Trail
            {
                CustomerId = inbound.CustomerId,
                Title = "Customer Referred",
                Type = (int)TrailTypes.Refer,
                ReferById = inbound.ReferById,
                ReferToId = inbound.ReferToId,
                Notes = reason,
                Comments = trailNote,
                Status = recordStatus
            };
            await _trailService.Add(trail);
            return true;
        }

        #region (Service method)

        /// <summary>
        /// Makes the next step of a Defined path Pending once the current one completes. Nothing
        /// happens for groups with any Driven row, an unknown referral, or no next step.
        /// </summary>
        private async Task SendRequestToNextDefinedReferral(long refferralId, Guid groupId)
        {
            var query = UnitOfWork.InOutBound.GetQueryable(x => x.GroupId == groupId).AsQueryable();
            if (query == null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            var isMultipleReferral = query.Any(x => x.PathType == (int)ReferralPathType.Driven);
            if(isMultipleReferral)
            {
                // It means that this referral is for multiple
                return;
            }

            var allIntBound = await query.OrderBy(x => x.PathOrder).ToListAsync();
            var data = allIntBound.FirstOrDefault(x => x.Id == refferralId);

            if (data == null)
            {
                return;
            }
            // Example: a completed row at PathOrder 2 looks for a row at exactly 3; if the orders
            // skip a number, no row is promoted.
            int currentOrder = data.PathOrder;

            var nextReferral = allIntBound.FirstOrDefault(x => x.PathOrder == currentOrder + 1);

            if(nextReferral == null)
            {
                return;
            }

            nextReferral.Status = (int)BoundStatus.Pending;
            await UnitOfWork.SaveChangesAsync();
        }
        /// <summary>
        /// Gives a new row's starting status: Pending unless it is one of several targets on a
        /// Driven path, or any target after the first on a Defined path, which start as
        /// AssignedToAdmin. Example: Defined with index 0 gives Pending, with index 2 gives
        /// AssignedToAdmin; Driven with one target gives Pending.
        /// </summary>
        private int GetStatusOnReferralPathType(bool isMultipleEntities, int pathType, int index)
        {
            var status = (int)BoundStatus.Pending;
            if ((pathType == (int)ReferralPathType.Driven) && isMultipleEntities)
            {
                status = (int)BoundStatus.AssignedToAdmin;
            }
            else if (pathType == (int)ReferralPathType.Defined && index == 0)
            {
                status = (int)BoundStatus.Pending;
            }
            else if (pathType == (int)ReferralPathType.Defined && index > 0)
            {
                status = (int)BoundStatus.AssignedToAdmin;
            }
            return status;
        }

        /// <summary>
        /// Outbound version of the inbound filter: the referring-doctor and speciality cases match
        /// the target (ReferTo) instead of the referrer. FilterBy values other than 1 to 4 leave
        /// the query unchanged.
        /// </summary>
        private async Task<IQueryable<InOutBound>> ApplyFilter(IQueryable<InOutBound> query, SearchPage search,
            bool isDateValid, DateTime searchDate)
        {
            var lowerSearchTerm = search.SearchTerm.ToLower();
            switch (search.FilterBy)
            {
                case 1:
                    query = query.Where(x => x.Customer != null && 
                    (x.Customer.FirstName.ToLower().Contains(lowerSearchTerm) || 
                    (x.Customer.LastName != null && x.Customer.LastName.ToLower().Contains(lowerSearchTerm))));
                    break;

                case 2:
                    query = query.Where(x => x.ReferTo != null && 
                    (x.ReferTo.FirstName.ToLower().Contains(lowerSearchTerm) || 
                    (x.ReferTo.LastName != null && x.ReferTo.LastName.ToLower().Contains(lowerSearchTerm))));
                    break;

                case 3:
                    // Runs the current query to get all target ids, then keeps only rows whose
                    // target has a category whose name contains the term.
                    var userEntitesIds = query.Select(x => x.ReferToId).ToList();
                    if (userEntitesIds != null && userEntitesIds.Any())
                    {
                        var ctaegories = await UnitOfWork.Category.
                            GetAll(x => x.Name.ToLower().Contains(lowerSearchTerm));
                        var catId = ctaegories.Select(x => x.Id).ToArray();
                        var userEntities = await UnitOfWork.UserEntity.GetAll(x => 
                            catId.Contains(x.CategoryId) && userEntitesIds.Contains(x.EntityId));
                        userEntitesIds = userEntities.Select(x => x.EntityId).ToList();

                        query = query.Where(x => userEntitesIds.Contains(x.ReferToId));
                    }
                    break;

                case 4:
                    query = query.Where(x => x.CustomerNotes != null && 
                                        x.CustomerNotes.ToLower().Contains(lowerSearchTerm));
                    break;
            }
            return query;
        }

        /// <summary>
        /// Newest first; CurrentPage is 1-based, so page 1 skips nothing.
        /// </summary>
        private async Task<List<InOutBound>> FetchPagedData(IQueryable<InOutBound> query, SearchPage search)
        {

            return await query.OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();
        }

        /// <summary>
        /// Promotes the group's escalated row to Pending only when exactly one remains. Example:
        /// after a rejection, one AssignedToAdmin row left is promoted; two or more leave the group
        /// waiting.
        /// </summary>
        private async Task ReferralProceedToLastOne(Guid groupId)
        {
            var inBoundAdmin = await UnitOfWork.InOutBound.
                GetAll(x => x.GroupId.Equals(groupId) && x.Status == (int)BoundStatus.AssignedToAdmin);
            if (!inBoundAdmin.Any())
            {
                return;
            }
            if(inBoundAdmin.Count() > 1)
            {
                return;
            }

            if (inBoundAdmin[0].Status == (int)BoundStatus.AssignedToAdmin)
            {
                inBoundAdmin[0].Status = (int)BoundStatus.Pending;
                await UnitOfWork.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Sets every other row of the group to CancelledByAdmin whatever its current status, so
        /// rows that were already completed or declined are overwritten too, then saves once.
        /// </summary>
        private async Task ChangeReferralStatusForOtherEntities(Guid referralGroupId, long referralId)
        {
            var otherReferals = await UnitOfWork.InOutBound.
                GetAll(x => x.Id != referralId && x.GroupId.Equals(referralGroupId));

            if (otherReferals == null)
            {
                return;
            }

            foreach (var obj in otherReferals)
            {
                obj.Status = (int)BoundStatus.CancelledByAdmin;
            }
            await UnitOfWork.SaveChangesAsync();
        }

        #endregion
    }
}
