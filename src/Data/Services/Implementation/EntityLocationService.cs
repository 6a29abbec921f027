/*
 * Stores and reports the locations attached to user entities. Add and Update write EntityLocation
 * rows through the inherited UnitOfWork, while GetAll and GetKPIs read EntityAddress rows
 * belonging to one admin's user entities. GetAll filters those addresses by a search term, keeps
 * the newest row per address line and returns one page with paging flags. GetKPIs picks the
 * address of the most referred-to entity and counts distinct cities and states. City, state and
 * county filters go through Search, which turns a name fragment into numeric ids using a JSON file
 * under the web root.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;
using Models;
using Models.Dto;
using Models.Dto.User;
using Models.DB.Users;
using Models.VM;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Data.Utility.Helpers;
using Models.DB;
using Constants = Data.Utility.Constants;
using Microsoft.EntityFrameworkCore;

namespace Data.Services.Implementation;
public class EntityLocationService(IHostingEnvironment env) : BaseService, IEntityLocationService
{
    /// <summary>
    /// Kept for WebRootPath, which Search needs to find its JSON file.
    /// </summary>
    private readonly IHostingEnvironment _env = env;

    public async Task<long> Add(Guid tenantId, int city, int state, int county, string location, long entityId, string createdById)
    {
        var entityLocation = new EntityLocation
        {
            TenantId = tenantId,
            City = city,   
            State = state,
            County = county,
            Location = location,
            UserEntityId = entityId,
            CreatedById = createdById
        };
        UnitOfWork.EntityLocation.Add(entityLocation);
        await UnitOfWork.SaveChangesAsync();
        // Read after the save, so the key assigned while saving is returned, not the value the new
        // object started with.
        return entityLocation.Id;
    }

    public async Task<bool> Update(int city, int state, int county, string location, long entityId)
    {
        // Rows are matched by owning user entity, not by their own id; when none matches, nothing
        // is written and false is returned.
        var entityLocation = await UnitOfWork.EntityLocation.Get(x => x.UserEntityId.Equals(entityId));
        if(entityLocation == null)
            return false;
        entityLocation.City = city;
        entityLocation.State = state;
        entityLocation.County = county;
        entityLocation.Location = location;
        UnitOfWork.EntityLocation.Update(entityLocation);
        return await UnitOfWork.SaveChangesAsync();
    }

    public async Task<SearchPage> GetAll(string adminId, SearchPage search, string timezone)
    {
        // ToArray runs this query now, so the ids are fixed before the address query below uses
        // them in its Contains filter.
        var userEntitiesIds = UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(adminId)).Select(x => x.Id).ToArray();
        var locations = UnitOfWork.EntityAddress.GetQueryable(x => userEntitiesIds.Contains(x.UserEntityId))
            .Include(x => x.UserEntity)
            .ThenInclude(x => x.CreatedBy)
            .AsQueryable();

        if (locations is null) return search;

        if (!string.IsNullOrEmpty(search.SearchTerm))
        {
            // An unknown FilterBy value falls to default and leaves the list unfiltered.
            switch (search.FilterBy)
            {
                case (int)Constants.FilterLocationBy.City:
                    {
                        // The term becomes the ids of every city whose name contains it, ignoring
                        // case, and a row is kept when its stored City id is one of those.
                        var cities = Search(search.SearchTerm.ToLower(), Constants.SearchStates.City);
                        locations = locations.Where(x => cities.Contains(x.City));
                        break;
                    }
                case (int)Constants.FilterLocationBy.State:
                    {
                        var states = Search(search.SearchTerm.ToLower(), Constants.SearchStates.State);
                        locations = locations.Where(x => states.Contains(x.State));
                        break;
                    }
                case (int)Constants.FilterLocationBy.County:
                    {
                        var counties = Search(search.SearchTerm.ToLower(), Constants.SearchStates.County);
                        locations = locations.Where(x => counties.Contains(x.County));
                        break;
                    }
                case (int)Constants.FilterLocationBy.Location:
                    {
                        locations = locations.Where(x => x.AddressLine1.ToLower().Contains(search.SearchTerm.ToLower()));
                        break;
                    }
                case (int)Constants.FilterLocationBy.Employee:
                    {
                        // A row matches when the creating user's first or last name contains the
                        // term; rows without a creator are dropped.
                        locations = locations.Where(x => x.UserEntity != null && x.UserEntity.CreatedBy != null && (x.UserEntity.CreatedBy.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) || x.UserEntity.CreatedBy.LastName.ToLower().Contains(search.SearchTerm.ToLower())));
                        break;
                    }
                default: break;
            }
        }

        // AsEnumerable moves the grouping into memory; since rows are sorted newest first, each
        // group's first element is the latest row for that address line. The result is deferred,
        // so Count and the page query below each run it.
        var groupedByDistintLocation = locations!.OrderByDescending(x => x.Created_at).AsEnumerable().GroupBy(x => x.AddressLine1).Select(g => g.FirstOrDefault()).Where(x => x != null);
        search.TotalCount = groupedByDistintLocation.Count();
        // For example, 23 distinct addresses with PageSize 10 give ceil(2.3) = 3 pages.
        search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / (double)search.PageSize);
        // CurrentPage counts from 1: page 3 with PageSize 10 skips 20 rows and takes the remaining
        // 3.
        var locationList = groupedByDistintLocation.Skip((search.CurrentPage - 1) * search.PageSize)
         .Take(search.PageSize)
         .Select(x => new UserEntityLocationDto
         {
             City = x.City,
             County = x.County,
             CreatedAt = TimeZoneConverter.ConvertToTimezone(x.Created_at, timezone),
             CreatedBy = Mapper.Map<UserMinimalDetails>(x.UserEntity.CreatedBy),
             Location = x.AddressLine1,
             State = x.State
         })
         .ToList();
        search.HasNext = search.CurrentPage < search.TotalPages;
        search.HasPrevious = search.CurrentPage > 1;
        search.Data = locationList;
        return search;
    }

    public async Task<EntityLocationsKPIsDto> GetKPIs(Guid TenantId, string adminId, DateTime? fromDate, DateTime? toDate)
    {
        // Counts this tenant's InOutBound rows per ReferToId inside the optional date window,
        // where a null bound leaves that side open, and keeps the id with the most rows; with no
        // rows, the key type's default comes back.
        var mostUsedReferToId = await UnitOfWork.InOutBound.GetQueryable(x => x.TenantId.Equals(TenantId) &&
        ((fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate))).GroupBy(x => x.ReferToId)
            .OrderByDescending(g => g.Count())
            .Select(g => g.Key)
            .FirstOrDefaultAsync();

        var userEntityQuery = UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(adminId)
                && ((fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate)));
        // Maps that referred-to id to the admin's user entity with the same EntityId within the
        // same window, or to the default when none is found.
        var mostUsedReferEntityId = await userEntityQuery.Where(x => x.EntityId.Equals(mostUsedReferToId)).Select(x => x.Id).FirstOrDefaultAsync();

        var userEntityIds = userEntityQuery.Select(x => x.Id).ToArray();

        // The date window limits which user entities count, not the creation time of the
        // addresses.
        var locations = UnitOfWork.EntityAddress.GetQueryable(x => userEntityIds.Contains(x.UserEntityId))
            .AsQueryable();

        // Null when the top entity has no address.
        var topLocation = await locations.Where(x => x.UserEntityId == mostUsedReferEntityId).Select(x => x.AddressLine1)
             .FirstOrDefaultAsync();

        // Both counts cover all addresses of the selected user entities, not only the top one.
        var totalCities = await locations.Select(x => x.City).Distinct().CountAsync();

        var totalStates = await locations.Select(x => x.State).Distinct().CountAsync();

        return new EntityLocationsKPIsDto
        {
            TopLocation = topLocation,
            TotalCities = totalCities,
            TotalStates = totalStates
        };
    }

    private int[]? Search(string searchTerm, Constants.SearchStates searchStates)
    {
        // The file is read and parsed on every call; it holds states, each with counties that hold
        // cities.
        var states = JsonConvert.DeserializeObject<List<State>>(File.ReadAllText(Path.Combine(_env.WebRootPath, "us countries.json")));

        switch (searchStates)
        {
            case Constants.SearchStates.State:

                return states!.Where(state =>
                     state != null
                     && (state.Name?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false))
                     .Select(x => x.Id)
                     .ToArray();

            case Constants.SearchStates.County:

                // Counties of all states are flattened before matching, skipping null states, null
                // county lists and null names.
                return states!.Where(state => state != null)
                                .SelectMany(state => state.Counties ?? Enumerable.Empty<County>())
                                .Where(county =>
                                    county != null
                                    && (county.Name?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false))
                                .Select(x => x.Id)
                                .ToArray();

            case Constants.SearchStates.City:

                return states?.Where(state => state != null)
                                .SelectMany(state => state.Counties ?? Enumerable.Empty<County>())
                                .Where(county => county != null)
                                .SelectMany(county => county.Cities ?? Enumerable.Empty<City>())
                                .Where(city =>
                                    city != null
                                    && (city.Name?.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ?? false))
                                .Select(x => x.Id)
                                .ToArray();
            default:
                // Any other kind yields an empty array, which would make a caller's Contains
                // filter drop every row.
                return [];
                
        }
    }
}
