/*
 * Handles the create, read, update and soft-delete of locations that belong to one user, through
 * the shared unit of work and mapper. Every owner-scoped query filters on UserId, so another
 * user's id acts as not found. Title comparisons lower-case both sides, which makes them
 * case-insensitive. GetLocationToAllAssociatedEntities throws when organizations at a location
 * still have live linked entities, so it can block a delete.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Constants;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.User;
using Models.VM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    public class LocationService : BaseService, ILocationService, ICrudService<Location, LocationDto, int>
    {
        public async Task<int> Add(LocationVM dto, string userId, string createdById)
        {
            // The mapper fills the other fields. Owner and creator are then set from the
            // arguments, which lets one user create a location on behalf of another.
            var model = Mapper.Map<Location>(dto);
            model.UserId = userId;
            model.CreatedById = createdById;
            // The coordinates come in as strings and are parsed with the current culture. Both
            // must parse before either is set; otherwise the mapped values stay.
            if (decimal.TryParse(dto.Latitude, out var latitude) &&
                   decimal.TryParse(dto.Longitude, out var longitude))
            {
                model.Latitude = latitude;
                model.Longitude = longitude;
            }
            UnitOfWork.Location.Add(model);
            await UnitOfWork.SaveChangesAsync();
            // Id is read after the save, so any key the store generated is already there.
            return model.Id;
        }

        public async Task<bool> Delete(int id, string userId)
        {
            var location = await UnitOfWork.Location.Get(x => x.UserId.Equals(userId) && x.Id == id);
            if (location != null)
            {
                // The row is kept and only marked Deleted in its status. A missing or foreign id
                // gives false without saving.
                location.Status = (int) LocationStatus.Deleted;
                return await UnitOfWork.SaveChangesAsync();
            }

            return false;
        }

        public async Task<string> GetByName(string loc, string userId)
        {
            // Returns the stored spelling of the title, or null when this user has no location
            // with that name.
            var location = await UnitOfWork.Location.Get(x => x.UserId.Equals(userId) && x.Title.ToLower().Equals(loc.ToLower()));
            return location?.Title;
        }

        public async Task<bool> IsExist(string newTitle, int id, string userId)
        {
            // Returns false when another location of this user, with a different id, already has
            // the same title, ignoring case. Otherwise it returns true.
            var location = await UnitOfWork.Location.Get(x => x.UserId.Equals(userId) && x.Id != id && x.Title.ToLower().Equals(newTitle.ToLower()));
            if (location != null)
            {
                return false;
            }

            return true;
        }
        public async Task<LocationDto> Get(int id, string userId)
        {
            var res = await UnitOfWork.Location.Get(x => x.UserId.Equals(userId) && x.Id == id);
            return Mapper.Map<LocationDto>(res);
        }

        public async Task<List<LocationDto>> GetAll(string userId)
        {
            var res = await UnitOfWork.Location.GetAll(x => x.UserId.Equals(userId));
            return Mapper.Map<List<LocationDto>>(res);
        }
        public async Task<SearchPage> GetAll(string userId, SearchPage search)
        {
            
            var data = UnitOfWork.Location.GetQueryable(x => x.UserId.Equals(userId));
            if (data == null)
                return search;
            // The search term is applied only when FilterBy is 1; with any other value the term is
            // ignored.
            if (!string.IsNullOrEmpty(search.SearchTerm) && search.FilterBy == 1)
            {
                data = data.Where(x => x.Title.ToLower().Contains(search.SearchTerm.ToLower()));
            }
            // CurrentPage counts from 1. Newest first: with PageSize 10 and page 3,
            // Skip(20).Take(10) gives rows 21 to 30.
            var res = await data.OrderByDescending(x => x.Created_at).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();

            // The count runs on the filtered query without paging. Example: 23 rows at PageSize 10
            // gives TotalPages 3, and page 3 has HasNext false and HasPrevious true.
            search.TotalCount = data.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            search.Data = Mapper.Map<List<LocationDto>>(res);
            return search;
        }

        public async Task<bool> Update(long Id, LocationVM vm,string userId)
        {
            var loc = await UnitOfWork.Location.Get(x => x.UserId.Equals(userId) && x.Id == Id);
            if (loc != null)
            {
                // Coordinates change only when both strings parse, while Title and MapLocation are
                // always overwritten.
                if (decimal.TryParse(vm.Latitude, out var latitude) &&
                    decimal.TryParse(vm.Longitude, out var longitude))
                {
                    loc.Latitude = latitude;
                    loc.Longitude = longitude;
                }
                loc.Title = vm.Title;
                loc.MapLocation = vm.MapLocation;
                loc.Updated_at = DateTime.UtcNow;
                UnitOfWork.Location.Update(loc);
            }
            // When the location is not found, nothing is changed but the save still runs and its
            // result is returned.
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task GetLocationToAllAssociatedEntities(int id)
        {
            // This query is not run yet: it is used as a subquery inside the UserEntity lookup
            // below.
            var locationEntityIds = UnitOfWork.Organization.GetQueryable(x => x.LocationId == id).Select(x => x.OrganizationEntityId);
            var userEntities = await UnitOfWork.UserEntity.GetAll(x => locationEntityIds.Contains(x.EntityId) && x.Entity != null && x.Entity.Status != (int)UserStatus.Deleted);
            // No live linked entity means the location may go; any found entity makes it throw
            // with the count in the message.
            if(userEntities == null || (userEntities != null && !userEntities.Any()))
            {
                return;
            }
            throw new Exception($"Cannot delete location. It is associated with {userEntities?.Count} entities.");
        }

        public async Task<int> Add(LocationDto dto, string userId)
        {
            // Unlike the view-model overload, coordinates are typed already and copied directly,
            // and the caller becomes both owner and creator.
            var model = new Location { Title = dto.Title, MapLocation = dto.MapLocation, Latitude = dto.Latitude, Longitude = dto.Longitude, UserId = userId, CreatedById = userId };
            UnitOfWork.Location.Add(model);
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }

        public async Task<bool> Update(LocationDto dto, string userId)
        {
            var loc = await UnitOfWork.Location.Get(x => x.UserId.Equals(userId) && x.Id == dto.Id);
            if (loc == null)
                return false;
            loc.Title = dto.Title;
            loc.MapLocation = dto.MapLocation;
            // All four fields are overwritten, including coordinates, even when they are null or
            // zero.
            loc.Latitude = dto.Latitude;
            loc.Longitude = dto.Longitude;
            loc.Updated_at = DateTime.UtcNow;
            UnitOfWork.Location.Update(loc);
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<LocationDto> Details(int id)
        {
            // No owner filter here, so any location id resolves; a missing one maps from null.
            var res = await UnitOfWork.Location.Get(x => x.Id == id);
            return Mapper.Map<LocationDto>(res);
        }
    }
}
