/*
 * Builds one page of map results for a user. A recursive SQL query gathers the UserEntities rows
 * reachable through the user's links to active accounts, and those rows are filtered by location,
 * category, specialty and name. Entity-type rows are paged, and each one gets the filtered
 * service-provider rows linked to it. Specialties for both kinds of row come from one query and
 * are passed, with the state list, to GetEntityNServiceProviderForMap. Its results fill the search
 * object's data and paging fields.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Constants;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.CategoriesSpecialty;
using Models.DB.Users;
using Models.Dto.User;
using Models.VM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace Data.Services.Implementation
{
    public partial class EntityService : BaseService, IEntityService
    {
        /// <summary>
        /// Returns the same search object it received, with Data, TotalCount, TotalPages, HasNext
        /// and HasPrevious set. CurrentPage and PageSize must be set beforehand: they drive Skip
        /// and Take, and PageSize divides the total.
        /// </summary>
        public async Task<MapSearchPage> Get_Entity_SPByLinkedEntityIdForMap(string userId, string entityId, bool isEntity, MapSearchPage search)
        {
            try
            {

                // The anchor takes the user's own links to active accounts. The recursive part
                // then follows links owned by each account already found, so a chain user→A→B
                // yields both rows. UNION rather than UNION ALL drops duplicate rows.
                var recursiveQuery = @"
                    WITH RecursiveEntities AS (
                        SELECT ue.*
                        FROM UserEntities ue 
                        INNER JOIN AspNetUsers e ON ue.EntityId = e.Id
                        WHERE ue.UserId = @p0 and e.Status = @p1
        
                        UNION
        
                        SELECT ue.*
                        FROM UserEntities ue
                        INNER JOIN RecursiveEntities re ON ue.UserId = re.EntityId
                        INNER JOIN AspNetUsers e ON ue.EntityId = e.Id
                        WHERE e.Status = @p1
                    )
                    SELECT * FROM RecursiveEntities";

                // @p0 and @p1 bind to userId and the Active status, in that order. The rows are
                // materialized and only their ids are kept for the next query.
                var eIds = _context.UserEntities.FromSqlRaw(recursiveQuery, userId, (int)UserStatus.Active).AsEnumerable().Select(x => x.Id).ToList();

                // The split query loads each included collection with its own statement. The
                // filters below are added to this queryable before it runs.
                var conditions = UnitOfWork.UserEntity.GetQueryable(x => eIds.Contains(x.Id))
                    .Include(x => x.Entity)
                    .Include(x => x.EntityAddresses)
                        .ThenInclude(x => x.EntityAddressSpecialties)
                        .ThenInclude(x => x.EntitySpecialty)
                    .Include(x => x.Category)
                    .Include(x => x.EntitySpecialties)
                    .Include(x => x.CustomerSurvey)
                        .ThenInclude(x => x.CustomerSurveyQuestions)
                    .Include(x => x.SPLinkedEntityAddresses)
                        .ThenInclude(x => x.EntityAddress)
                    .Include(x => x.EntityAddresses)
                    .Include(x => x.SPLinkedEntityAddresses)
                        .ThenInclude(x => x.SPLinkedEntityAddressSpecialties)
                        .ThenInclude(x => x.ServiceProviderSpecialty)
                        .ThenInclude(x => x.Specialty)
                    .AsSplitQuery();

                if (conditions == null)
                {
                    return null;
                }
                if (isEntity)
                {
                    // When isEntity is set, rows linked to entityId itself are excluded.
                    conditions = conditions.Where(x => !x.EntityId.Equals(entityId));
                }
                    // Location and category filters apply only when the id is present and
                    // non-zero, so 0 means no filter.
                    if (search.CityId != null && search.CityId != 0)
                    {
                        conditions = conditions.Where(x => x.EntityLocations.City == search.CityId);
                    }
                    if (search.StateId != null && search.StateId != 0)
                    {
                        conditions = conditions.Where(x => x.EntityLocations.State == search.StateId);
                    }
                    if (search.CountyId != null && search.CountyId != 0)
                    {
                        conditions = conditions.Where(x => x.EntityLocations.County == search.CountyId);
                    }
                    if (search.CategoryId != null && search.CategoryId != 0)
                    {
                        conditions = conditions.Where(x => x.CategoryId == search.CategoryId);
                    }
                    if (search.SpecialtyId != null && search.SpecialtyId.Any(x => x > 0))
                    {
                        // The ids that pass the filters so far are read here. If none remain, the
                        // specialty step is skipped, leaving the already empty result unchanged.
                        var userEntitesIds = conditions.Select(x => x.Id).ToList();
                        if (userEntitesIds != null && userEntitesIds.Any())
                        {
                            // Keeps rows having at least one selected specialty. A row with two
                            // matches appears twice in the list, which Contains tolerates.
                            var entitySpecialties = await UnitOfWork.EntitySpecialty.GetAll(x => x.UserEntityId != null && userEntitesIds.Contains((long)x.UserEntityId) && search.SpecialtyId.Contains(x.SpecialtyId));
                            userEntitesIds = entitySpecialties.Select(x => (long)x.UserEntityId).ToList();

                            conditions = conditions.Where(x => userEntitesIds.Contains(x.Id));
                        }
                    }
                    if (!string.IsNullOrEmpty(search.SearchTerm))
                    {
                        if (search.FilterBy == 1)
                        {
                            // Every word must appear, case-insensitively, in the first or last
                            // name. For "ann lee", first name "Ann" with last name "Leeds"
                            // matches. Other FilterBy values ignore the term.
                            var terms = search.SearchTerm.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                            conditions = conditions.Where(x => x.Entity != null && terms.All(term =>
                                                              (x.Entity.FirstName != null && x.Entity.FirstName.ToLower().Contains(term.ToLower())) ||
                                                              (x.Entity.LastName != null && x.Entity.LastName.ToLower().Contains(term.ToLower()))));
                        }
                    }
           
                // Only Entity-type rows are paged, newest first. Page 3 with a size of 10 skips 20
                // rows and takes the next 10.
                var entities = await conditions.Where(e => e.EntityType == (int)EntityTypes.Entity)
                   .OrderByDescending(x => x.Created_at)
                   .Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();
                var entityIds = entities.Select(x => x.EntityId);
                var eIdsToList = entities.Select(x => x.Id).ToList();
                // Providers come from the same filtered queryable, so they must pass the same
                // filters. Only those linked to an entity on this page are loaded.
                var serviceProviders = conditions.Where(e => e.EntityType == (int)EntityTypes.ServiceProvider && entityIds.Contains(e.EntityLinkId)).ToArray();
                var spUserEntityId = serviceProviders.Select(x => x.Id).ToArray(); 
                var spLinkedEntityAddresses = UnitOfWork.SPLinkedEntityAddress.GetQueryable(x => spUserEntityId.Contains(x.ServiceProviderId)).Include(x => x.EntityAddress); 
                var bothEntities_SP = spUserEntityId.Concat(eIdsToList).ToList(); 
                // One query loads specialties for the page's entities and their providers, and the
                // shared list is passed to every mapping call.
                var userSpecialties = await UnitOfWork.EntitySpecialty.GetQueryable(x => x.UserEntityId != null && bothEntities_SP.Contains((long)x.UserEntityId))
                    .Include(x => x.Specialty).AsQueryable().ToListAsync();
                List<Entity_SPMapDetails> entity_SPDetails = [];
                // The state list is read from a JSON file under the web root on each call and
                // handed only to entity mappings. Provider mappings get null for it and receive
                // the linked addresses instead.
                var states = JsonConvert.DeserializeObject<List<State>>(File.ReadAllText(Path.Combine(_env.WebRootPath, "us countries.json")));
                foreach (var item in entities)
                {
                    var resutl = Mapper.Map<Entity_SPMapDetails>(GetEntityNServiceProviderForMap(item, userId, userSpecialties, null, states));
                    foreach (var singleSp in serviceProviders.Where(x => x.EntityLinkId == item.EntityId).ToArray())
                    {
                        var data = GetEntityNServiceProviderForMap(singleSp, userId, userSpecialties, spLinkedEntityAddresses.ToArray(), null);
                        resutl.ServicesProviders.Add(data);
                    }
                    entity_SPDetails.Add(resutl);
                }
                search.Data = entity_SPDetails;
                // The total counts filtered Entity rows across all pages, ignoring Skip and Take.
                // 23 rows with a page size of 10 give 3 pages, so page 2 has both next and
                // previous.
                search.TotalCount = conditions.Where(e => e.EntityType == (int)EntityTypes.Entity).Count();
                search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize); 
                search.HasNext = search.CurrentPage < search.TotalPages;
                search.HasPrevious = search.CurrentPage > 1;
                return search;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
