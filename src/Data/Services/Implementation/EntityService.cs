/*
 * Manages the links between an owning user and the entities or service providers attached to it,
 * and the addresses, specialties and ratings that hang off each link. Reads mix LINQ queries
 * through UnitOfWork with raw SQL on ApplicationDbContext: a recursive query gathers a whole tree
 * of links, and paged map and table searches get ordered IDs from SQL, then load full rows and
 * reshape them into view objects. Add writes in several saves, because later rows need the
 * database IDs given to earlier ones. Update and UpdateProfile change an existing link or its
 * first address.
 */
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration;
using Data.Utility;
using Database;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.Surveys;
using Newtonsoft.Json;
using System.Net.WebSockets;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.Extensions.Logging;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.User;
using Models.VM;
using Models.DB.CategoriesSpecialty;

using static Data.Utility.Constants.Constants;
using Data.Utility.Constants;

namespace Data.Services.Implementation
{
    public partial class EntityService : BaseService, IEntityService
    {
        private readonly IHostingEnvironment _env;
        /// <summary>
        /// Used directly for raw SQL queries and for change-tracking control that the unit of work
        /// does not expose here.
        /// </summary>
        private readonly ApplicationDbContext _context;

        public EntityService(IHostingEnvironment env, ApplicationDbContext context)
        {
            _env = env;
            _context = context;
        }

        /// <summary>
        /// Counts the admin's links of one entity type by the status of the linked user. The date
        /// bounds are optional and inclusive, and each runs on Created_at, so a null fromDate or
        /// toDate leaves that side open. Each count is a separate database query. Statuses other
        /// than Pending, Active and Inactive appear in none of the three totals.
        /// </summary>
        public EntityKPIsDto GetKPIs(int entityType, string adminId, DateTime? fromDate, DateTime? toDate)
        {
            var userEntitites = UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(adminId) && x.EntityType == entityType
                                                                            && ((fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate)))
                                                                                .Include(x => x.Entity).AsQueryable();

            var pending = userEntitites.Count(x => x.Entity.Status == (int)UserStatus.Pending);
            var active = userEntitites.Count(x => x.Entity.Status == (int)UserStatus.Active);
            var inactive = userEntitites.Count(x => x.Entity.Status == (int)UserStatus.Inactive);
            return new EntityKPIsDto()
            {
                ActiveCount = active,
                InActiveCount = inactive,
                PendingCount = pending,
            };
        }

        public async Task<EntityMapKPIsVM> GetMapKPIs(string adminId, DateTime? fromDate, DateTime? toDate)
        {
            // The anchor selects every link the admin owns directly. The recursive part then
            // follows any link whose owner is an entity already found, but only when that entity's
            // user has status @p1. UNION drops duplicate rows, so a link reached twice appears
            // once.
            string recursiveQuery = $@"
                    WITH RecursiveEntities AS (
                        SELECT ue.*
                        FROM UserEntities ue 
                        WHERE ue.UserId = @p0
        
                        UNION
        
                        SELECT ue.*
                        FROM UserEntities ue
                        INNER JOIN RecursiveEntities re ON ue.UserId = re.EntityId
                        INNER JOIN AspNetUsers e ON ue.EntityId = e.Id
                        WHERE e.Status = @p1
                    )
                    SELECT * FROM RecursiveEntities";
            // AsEnumerable runs the raw query as written, and only the IDs are kept. The query
            // below then reuses them as an in-memory list for Contains.
            var eIds = _context.UserEntities
                .FromSqlRaw(recursiveQuery, adminId, (int)UserStatus.Active)
                .AsEnumerable().Select(x => x.Id).ToList();

            var query = UnitOfWork.UserEntity.GetQueryable(x => eIds.Contains(x.Id)
                                                            && ((fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate)))
                                        .Include(x => x.Entity)
                                        .Include(x => x.EntityLocations)
                                        .AsQueryable();

            // IDs are taken from the filtered query, so the location filter below only sees
            // locations of links inside the date range.
            var userEntitiesId = await query
                              .Select(x => x.Id)
                              .ToListAsync();
            var locations = query
                .Select(x => x.EntityLocations)
                .Where(x => userEntitiesId.Contains(x.UserEntityId))
                .AsQueryable();

            int activeEntities = await query.CountAsync(x => x.Entity.Status == (int)UserStatus.Active && x.EntityType == (int)EntityTypes.Entity);
            int activeProviders = await query.CountAsync(x => x.Entity.Status == (int)UserStatus.Active && x.EntityType == (int)EntityTypes.ServiceProvider);
            // Distinct values of each column are counted on their own, so these are counts of
            // different State, County and City values among the matching locations.
            int totalStates = await locations.Select(x => x.State).Distinct().CountAsync();
            int totalCounties = await locations.Select(x => x.County).Distinct().CountAsync();
            int totalCities = await locations.Select(x => x.City).Distinct().CountAsync();
            return new EntityMapKPIsVM()
            {
                ActiveEntities = activeEntities,
                ActiveProviders = activeProviders,
                TotalStates = totalStates,
                TotalCities = totalCities,
                TotalCounties = totalCounties,
            };
        }

        /// <summary>
        /// Runs a paged, distance-aware raw SQL search that returns matching link rows in display
        /// order. Those rows are then reloaded with their navigations and turned into map details.
        /// The Total column on the first returned row is taken as the full match count for all
        /// pages.
        /// </summary>
        public async Task<MapSearchPage> MapListing(string userId, bool isEntity, string entityId, MapSearchPage search)
        {
            var recordsWithDistance = await _context.UserEntities
                    .FromSqlRaw(GetMyCustomersWithDistance, userId, entityId, search.Latitude, search.Longitude,
                        search.SearchText, (int)UserStatus.Active, search.Specilaties,
                        (int)SharingScopes.AddSpecificGroups, RadiusMiles.Ten, PageSize.PostDisplayPerPage,
                        search.Page, search.FilterDistance, search.EntityType).AsNoTracking()
                    .ToListAsync();

            MapSearchPage results;
            if (recordsWithDistance != null && recordsWithDistance.Any())
            {
                var total = recordsWithDistance.First().Total;

                var ids = recordsWithDistance.Select(x => x.Id);
                // The raw rows carry no related data, so the matching links are loaded again with
                // the related data the map card reads.
                var records = UnitOfWork.UserEntity.Include(x => ids.Contains(x.Id), x => x.CreatedBy, x => x.Category, x => x.EntityLink,
                                                                                    x => x.Entity,
                                                                                    x => x.EntityAddresses, x => x.CustomerSurvey,
                                                                                    x => x.SPLinkedEntityAddresses)
                                                    .Include(x => x.EntitySpecialties).ThenInclude(x => x.Specialty);

                // The reload comes back in database order, so it is sorted by each ID's position
                // in the SQL result to keep the distance ranking.
                results = new MapSearchPage
                {
                    Mappers = records.ToList().OrderBy(x => ids.ToList().IndexOf(x.Id)).Select(item => GetEntityNServiceProviderForMap(item, userId, item.EntitySpecialties)).ToList(),
                    Total = total,
                    MapDisplayPerPage = PageSize.MapDisplayPerPage
                };
            }
            else
            {
                results = new MapSearchPage
                {
                    Mappers = new List<EntityMapDetails>(),
                    Total = 0,
                    MapDisplayPerPage = PageSize.MapDisplayPerPage
                };
            }
            return results;
        }

        /// <summary>
        /// Builds one map card from a loaded link. spLinkedAddresses and states are optional. When
        /// they are left out, as in MapListing, service providers get no linked addresses and every
        /// state, county and city name on an address is an empty string.
        /// </summary>
        private EntityMapDetails GetEntityNServiceProviderForMap(UserEntity item, string userId,
                                                                 List<EntitySpecialty> entitySpecailties,
                                                                 SPLinkedEntityAddress[] spLinkedAddresses = null, 
                                                                 List<State> states = null)
        {
            var entity = new EntityMapDetails()
            {
                Id = item.EntityId,
                UserEntityId = item.Id,
                FirstName = item.Entity.FirstName,
                LastName = item.Entity.LastName,
                Email = item.Entity.Email,
                CountryCode = item.CountryCode,
                Phone = item.Phone,
            };

            // ProfileImage
            string profileImage = item.Entity.ProfileImage;
            // A stored image is used as-is. Otherwise the code builds an avatar URL from the name.
            if (profileImage != null && !string.IsNullOrEmpty(profileImage))
            {
                entity.ProfileImage = profileImage;
            }
            else if (string.IsNullOrEmpty(profileImage))
            {
                // Only the first name of an Entity has its spaces replaced by '+'. For example, an
                // Entity named "Green Valley" with no last name gives "Green+Valley", and a
                // provider "Ann" "Lee" gives "Ann+Lee". When FirstName is null, the part of the
                // email before the first '@' is used instead.
                var fName = item.EntityType != (int)EntityTypes.Entity ? entity?.FirstName : entity?.FirstName?.Replace(" ", "+");
                var lName = entity?.LastName != null ? $"+{entity?.LastName}" : string.Empty;
                var name = entity.FirstName == null ? entity?.Email?.Split("@")[0] : $"{fName}{lName}";
                entity.ProfileImage = $"https://ui-avatars.com/api/?name={name}&size=330";
            }

            // Keeps only the specialties that belong to this link, because the caller may pass a
            // list covering several links.
            var entitySpecialities = entitySpecailties.Where(x => x.UserEntityId == item.Id).ToList();

            // Entity - Get Specialties from linked addresses
            if (item.EntityType == (int)EntityTypes.Entity)
            {
                entity.EntityAddresses = Mapper.Map<EntityAddressDto[]>(item.EntityAddresses);
                foreach (var addressDto in entity.EntityAddresses)
                {
                    // Flattens the specialty join rows of all addresses and keeps those for this
                    // address. The result is the specialty names that were linked to it when it
                    // was added.
                    addressDto.Specialties = item.EntityAddresses.SelectMany(x => x.EntityAddressSpecialties)
                                                            .Where(x => x.EntityAddressId == addressDto.Id)
                                                            .Select(s => s.EntitySpecialty.Specialty.Name)
                                                            .ToArray();
                }
                foreach (var addressDto in entity.EntityAddresses)
                {
                    // Resolves the stored state, county and city IDs to names by walking the
                    // state, then county, then city tree. A missing step gives an empty name.
                    var state = states?.FirstOrDefault(x => x.Id == addressDto.State);
                    addressDto.StateName = state?.Name ?? string.Empty;
                    var county = state?.Counties.FirstOrDefault(x => x.Id == addressDto.County);
                    addressDto.CountyName = county?.Name ?? string.Empty;
                    var city = county?.Cities.FirstOrDefault(x => x.Id == addressDto.City);
                    addressDto.CityName = city?.Name ?? string.Empty;
                }
            }
            else if (item.EntityType == (int)EntityTypes.ServiceProvider)
            {
                // A provider's addresses are the entity addresses it was linked to, matched on the
                // provider's EntityId.
                var addresses = spLinkedAddresses?.Where(a => a.ServiceProvider.EntityId == item.EntityId)
                                                         .Select(x => x.EntityAddress)
                                                         .ToArray();

                entity.EntityAddresses = Mapper.Map<EntityAddressDto[]>(addresses); // If User is SP
            }
            entity.Categories = new EntityCategoryDto
            {
                Name = item.Category.Name,
                EntitySpecialty = entitySpecialities.Select(x => x.Specialty.Name).ToArray()
            };

            // For Rating
            var reviews = item.CustomerSurvey
                .Select(x => x.CustomerSurveyQuestions.Where(z => z.SurveyType == (int)SurveyType.ServiceProviderSurvey).FirstOrDefault())
                .ToList();

            var allReviews = reviews
                                ?.Select(z => z?.Reviews)
                                .Where(r => r.HasValue)
                                .Select(r => r.Value)
                                .ToList();

            // The rating is the mean of the remaining review values, capped at 5, or 0 when there
            // are none. For example, reviews 4, 5 and 3 give Rating 4 and TotalRating 3.
            double? rating = (allReviews != null && allReviews.Any()) ? Math.Min(allReviews.Average(), 5) : 0;
            int? totalRating = (allReviews != null && allReviews.Any()) ? allReviews.Count() : 0;

            entity.Rating = (double)rating;
            entity.TotalRating = (int)totalRating;

            return entity;
        }

        /// <summary>
        /// Paged table search over the admin's links through raw SQL, restored to SQL order after
        /// the rows are reloaded. When userStatus is null, the search filters on Pending. The
        /// survey link is set on the result whether or not any rows matched.
        /// </summary>
        public async Task<SearchPage> TableListing(string adminId, string timezone, bool isEntity, string entityId, SearchPage search, int entityType, UserStatus? userStatus = null)
        {
            var userEntities = GetRecursiveEntities(adminId);
            var recordsWithDistance = _context.UserEntities
                                        .FromSqlRaw(GetEntityNServiceProviderWithDistance, adminId, search.Latitude, search.Longitude, search.SearchText,
                                         (userStatus == null ? (int)UserStatus.Pending : (int)userStatus), entityType, PageSize.PostDisplayPerPage, search.Page).AsNoTracking()
                                        .ToList();

            SearchPage results;
            if (recordsWithDistance != null && recordsWithDistance.Any())
            {
                var total = recordsWithDistance.First().Total;

                var ids = recordsWithDistance.Select(x => x.Id);
                var records = UnitOfWork.UserEntity.Include(x => ids.Contains(x.Id), x => x.Category, x => x.EntityAddresses,
                                                                                      x => x.SPLinkedEntityAddresses, x => x.EntityAddresses,
                                                                                      x => x.CreatedBy, x => x.EntityLink, x => x.Entity.EntitySpecialty);

                // The sort by position in the SQL result keeps the order the raw query produced.
                results = new SearchPage
                {
                    Results = records.ToList().OrderBy(x => ids.ToList().IndexOf(x.Id)).Select(item => GetEntityNServiceProviderForListing(item, adminId, timezone)).ToList(),
                    Total = total
                };
            }
            else
            {
                results = new SearchPage
                {
                    Results = new List<object>(),
                    Total = 0
                };
            }

            results.SurveyLink = ClientApp.URL + ClientApp.SurveyPath;
            return results;
        }

        /// <summary>
        /// Number of links owned directly by userId, with no status or type filter.
        /// </summary>
        public int Count(string userId)
        {
            return UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(userId)).Count();
        }

        /// <summary>
        /// True when userId already has a link to entityId.
        /// </summary>
        public bool IsExistEntity(string entityId, string userId)
        {
            return UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId)).Any();
        }

        /// <summary>
        /// Creates a link and its address data, and returns the new link ID. The link is saved
        /// first so its generated Id can serve as a foreign key. For an Entity, addresses arrive as
        /// a JSON string. For a service provider, linked addresses arrive as one JSON string per
        /// address. The literal strings "null" and "undefined" count as missing input.
        /// </summary>
        public async Task<long> Add(EntityVM vm, string entityAddresses, string userId, string entityId, string createdById)
        {
            // Linking with Provider or addNewships
            UserEntity model = new UserEntity
            {
                CategoryId = vm.CategoryId,
                EntityId = entityId,
                UserId = userId,
                Phone = vm.Phone,
                CountryCode = vm.CountryCode,
                EntityType = vm.EntityType,
                CreatedById = createdById,
                EntityLinkId = vm.EntityType == (int)EntityTypes.ServiceProvider ? vm.LinkEntityId : null
            };

            UserEntity userEntity = UnitOfWork.UserEntity.Add(model);
            // This save gives userEntity its Id, which every address, specialty and link row below
            // refers to.
            await UnitOfWork.SaveChangesAsync();

            // Multiple Entity Addresses
            if (vm.EntityType == (int)EntityTypes.Entity && !string.IsNullOrEmpty(entityAddresses) && !entityAddresses.Equals("null") && !entityAddresses.Equals("undefined"))
            {
                try
                {
                    var entityAddressSpecialtyList = new List<EntityAddressSpecialty>();
                    var addresses = JsonConvert.DeserializeObject<List<UserAddressVM>>(entityAddresses);

                    if (addresses != null && addresses.Any())
                    {
                        // The position i comes from the full list, so skipping an entry with an
                        // empty AddressLine1 leaves a gap in Index values. UpdateProfile relies on
                        // Index 0 being the first address.
                        foreach (var (val, i) in addresses.Select((val, i) => (val, i)))
                        {
                            if (!string.IsNullOrEmpty(val.AddressLine1))
                            {
                                var addressmodel = new EntityAddress()
                                {
                                    Index = i,
                                    UserEntityId = userEntity.Id,
                                    AddressLine1 = (val.AddressLine1.Equals("null") || val.AddressLine1.Equals("undefined")) ? string.Empty : val.AddressLine1,
                                    AddressLine2 = (string.IsNullOrEmpty(val.AddressLine2) || val.AddressLine2.Equals("null") || val.AddressLine2.Equals("undefined")) ? null : val.AddressLine2,
                                    City = val.City,
                                    State = val.State,
                                    County = val.County
                                };
                                // Coordinates are stored only when both parse as decimals. If
                                // either one fails, neither is set.
                                if (decimal.TryParse(val.Latitude, out decimal lat) && decimal.TryParse(val.Longitude, out decimal lng))
                                {
                                    addressmodel.Latitude = lat;
                                    addressmodel.Longitude = lng;
                                }
                                UnitOfWork.EntityAddress.Add(addressmodel);

                                // Specialties Linked with Address
                                var entitySPlist = new List<EntitySpecialty>();
                                foreach (var id in val.SpecialtyIds)
                                {
                                    entitySPlist.Add(new EntitySpecialty
                                    {
                                        UserEntityId = userEntity.Id,
                                        SpecialtyId = id,
                                        IsLinkedToAddress = true
                                    });
                                }
                                UnitOfWork.EntitySpecialty.AddRange(entitySPlist.ToArray());
                                // This save assigns IDs to both the address added above and its
                                // specialties, and the join rows built next need both.
                                await UnitOfWork.SaveChangesAsync();

                                foreach (var entitySpecialty in entitySPlist)
                                {
                                    var entityAddressSpecialtyModel = new EntityAddressSpecialty
                                    {
                                        EntityAddressId = addressmodel.Id,
                                        EntitySpecialtyId = entitySpecialty.Id
                                    };
                                    entityAddressSpecialtyList.Add(entityAddressSpecialtyModel);
                                }
                            }
                        }
                    }
                    if (entityAddressSpecialtyList.Any())
                    {
                        // These join rows are only queued here. The final SaveChangesAsync at the
                        // end of the method writes them.
                        UnitOfWork.EntityAddressSpecialty.AddRange(entityAddressSpecialtyList.ToArray());
                    }
                }
                catch (Exception) { throw; }
            }

            var serviceProviderAddSpecialties = new List<SPLinkedEntityAddressSpecialty>();
            // SP's Linked Address with Specialties
            if (vm.EntityType == (int)EntityTypes.ServiceProvider && vm.LinkEntityAddressSpecialty?.Any() == true)
            {
                // deserializing the linked address strings 
                List<SPEntityAddressSpecialtyVM> linkedAddressSpecialties = new List<SPEntityAddressSpecialtyVM>();
                foreach (var addrString in vm.LinkEntityAddressSpecialty)
                {
                    var linkedAddressSpecialty = JsonConvert.DeserializeObject<SPEntityAddressSpecialtyVM>(addrString);
                    if (linkedAddressSpecialty != null)
                    {
                        linkedAddressSpecialties.Add(linkedAddressSpecialty);
                    }
                }

                // adding the serviceProviderAddresses to table 
                var spLinkEntityAddressesList = new List<SPLinkedEntityAddress>();
                foreach (var addressNSpecialties in linkedAddressSpecialties)
                {
                    spLinkEntityAddressesList.Add(new SPLinkedEntityAddress
                    {
                        ServiceProviderId = userEntity.Id,
                        EntityAddressId = addressNSpecialties.LinkEntityAddressId
                    });
                }
                UnitOfWork.SPLinkedEntityAddress.AddRange(spLinkEntityAddressesList.ToArray());
                // The provider's address links are saved first so that each one has an Id before
                // its specialty join rows are built.
                await UnitOfWork.SaveChangesAsync();

                // adding serviceProviderSpecilty to table (With IsLinkedAddress = true)
                foreach (var addressNSpecialties in linkedAddressSpecialties)
                {
                    // Matches on the entity address ID. If the input repeats an address, the
                    // specialties for every repeat attach to the first link row for it.
                    var linkEntityAddress = spLinkEntityAddressesList.FirstOrDefault(x => x.EntityAddressId == addressNSpecialties.LinkEntityAddressId);
                    if (linkEntityAddress != null)
                    {
                        var entitySPlist = new List<EntitySpecialty>();
                        foreach (var id in addressNSpecialties.SpecialtyId)
                        {
                            entitySPlist.Add(new EntitySpecialty
                            {
                                UserEntityId = userEntity.Id,
                                SpecialtyId = id,
                                IsLinkedToAddress = true
                            });
                        }
                        UnitOfWork.EntitySpecialty.AddRange(entitySPlist.ToArray());
                        await UnitOfWork.SaveChangesAsync();

                        // adding serviceProviderSpecialtyLinkAddress 
                        foreach (var entitySpecialty in entitySPlist)
                        {
                            serviceProviderAddSpecialties.Add(new SPLinkedEntityAddressSpecialty
                            {
                                ServiceProviderSpecialtyId = entitySpecialty.Id,
                                SPLinkedEntityAddressId = linkEntityAddress.Id
                            });
                        }
                    }
                }

            }
            if (serviceProviderAddSpecialties.Any())
            {
                UnitOfWork.SPLinkedEntityAddressSpecialty.AddRange(serviceProviderAddSpecialties.ToArray());
            }
            // Writes any join rows still queued from either branch. With nothing queued, it saves
            // no rows.
            await UnitOfWork.SaveChangesAsync();
            return userEntity.Id;
        }

        /// <summary>
        /// Overwrites a link's fields from the view model without loading it first. It returns true
        /// with the link Id whenever the save completes, and leaves addresses and specialties
        /// unchanged.
        /// </summary>
        public async Task<(bool alreadyExisted, long userEntityId)> Update(EntityVM vm, string entityAddresses, string userId, string entityId)
        {
            UserEntity model = new UserEntity
            {
                Id = vm.Id,
                CategoryId = vm.CategoryId,
                EntityId = entityId,
                UserId = userId,
                Phone = vm.Phone,
                CountryCode = vm.CountryCode,
                EntityType = vm.EntityType,
            };

            // Update marks every property of the detached model as modified. The three lines after
            // it exclude the creator, the entity link and the creation time, so those keep their
            // stored values instead of the model's empty ones.
            UnitOfWork.UserEntity.Update(model);
            _context.Entry(model).Property(x => x.CreatedById).IsModified = false;
            _context.Entry(model).Property(x => x.EntityLinkId).IsModified = false;
            _context.Entry(model).Property(x => x.Created_at).IsModified = false;
            await UnitOfWork.SaveChangesAsync();

            return (true, model.Id);
        }

        /// <summary>
        /// Moves the coordinates of the first address (Index 0) of the first link found for
        /// entityId. It returns false when there is no such link or address. Otherwise it returns
        /// the result of the save.
        /// </summary>
        public async Task<bool> UpdateProfile(ProfileVM vm, string entityId)
        {
            var userEntity = await UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(entityId))
                                                        .Include(x => x.Entity)
                                                        .Include(x => x.EntityAddresses)
                                                        .FirstOrDefaultAsync();
            if (userEntity == null)
            {
                return false;
            }
            var entityaddress = userEntity.EntityAddresses.FirstOrDefault(x => x.Index == 0);
            if (entityaddress == null)
            {
                return false;
            }
            // If either coordinate fails to parse, the address is still marked updated and saved
            // with its old coordinates.
            if (decimal.TryParse(vm.Latitude, out decimal lat) && decimal.TryParse(vm.Longitude, out decimal lng))
            {
                entityaddress.Latitude = lat;
                entityaddress.Longitude = lng;
            }
            UnitOfWork.EntityAddress.Update(entityaddress);

            return await UnitOfWork.SaveChangesAsync();
        }
    }
}
