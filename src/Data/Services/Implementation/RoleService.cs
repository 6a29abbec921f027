/*
 * Manages the roles owned by one user: paged search, a plain name list, a duplicate-name check,
 * creation, renaming with replacement of access rights, and deletion. Each role has a DisplayName
 * shown to users and a system Name made of that text plus five random characters, retried against
 * the RoleManager until no role holds it. Data goes through the UnitOfWork repositories and the
 * Mapper inherited from BaseService. Write methods return the result of the final SaveChangesAsync
 * as their status, and most queries filter on the caller's UserId.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Helpers;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.Roles;
using Models.Dto;
using Models.Dto.Roles;
using static Data.Utility.Constants.Constants;

namespace Data.Services.Implementation
{
    public class RoleService : BaseService, IRoleService
    {
        /// <summary>
        /// Used only to confirm that a generated system name is not already taken.
        /// </summary>
        private readonly RoleManager<Role> roleManager;

        public RoleService(RoleManager<Role> roleManager)
        {
            this.roleManager = roleManager;
        }


        /// <summary>
        /// Matches on the system Name, not DisplayName, and does not filter by user. A matching
        /// role must exist, because the null-forgiving operator means a missing role throws once
        /// its Id is read.
        /// </summary>
        public async Task<RoleDto> GetByName(string name)
        {
            var result = await UnitOfWork.Role.GetQueryable(x => x.Name.Equals(name)).Include(x => x.RoleAccesses).FirstOrDefaultAsync();

            return new RoleDto()
            {
                Id = result!.Id,
                Name = result.DisplayName,
                RoleAccesses = Mapper.Map<RoleAccessDto[]>(result.RoleAccesses)
            };

        }


        public async Task<SearchPage> GetAll(string userId, SearchPage search, string timezone)
        {
            var query = UnitOfWork.Role.GetQueryable(x => x.UserId != null && x.UserId.Equals(userId))
                        .Include(x => x.RoleAccesses)
                        .AsQueryable();

            // When the user owns no roles, search is returned untouched, so its TotalCount, Data
            // and paging flags keep whatever the caller sent.
            if (!query.Any())
            {
                return search;
            }

            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                // The term is first matched against the static access names. If any match, roles
                // are filtered to those granting one of those accesses; otherwise the term is
                // matched against the role's system Name. For example, a term that matches no
                // access name falls back to the Name filter.
                var rolesAccess = RoleAccesses.RoleAccessList.Where(x => x.Name.ToLower().Contains(search.SearchTerm.ToLower())).Select(x => x.Id).ToList();

                if (!rolesAccess.Any())
                {
                    query = query.Where(x => x.Name != null && x.Name.ToLower().Contains(search.SearchTerm.ToLower()));
                }

                if (rolesAccess.Any())
                {
                    query = query.Where(x => x.RoleAccesses != null && x.RoleAccesses.Any(z => rolesAccess.Contains(z.AccessId)));
                }
            }

            // Pages are 1-based. With CurrentPage 3 and PageSize 10, 20 rows are skipped and 10
            // are taken, so PageSize must be above zero.
            var items = await query.Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).Select(x => x).ToListAsync();

            // Counts the whole filtered query, not the fetched page, which costs a second database
            // round trip.
            search.TotalCount = query.Count();
            // For example, 25 roles at PageSize 10 give 3 pages, so HasNext is true on pages 1 and
            // 2 only.
            search.TotalPages = (int)Math.Ceiling(search.TotalCount / (double)search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            // Created_at is stored in UTC by AddRole and is converted to the caller's timezone for
            // display.
            List<RoleDto> _roles = [];
            foreach (var item in items)
            {
                _roles.Add(new RoleDto()
                {
                    Name = item.DisplayName,
                    Id = item.Id,
                    RoleAccesses = Mapper.Map<RoleAccessDto[]>(item.RoleAccesses),
                    Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, timezone)
                });
            }
            search.Data = _roles;
            return search;
        }


        public async Task<List<RoleNameOnlyDto>?> GetAll(string userId)
        {
            var all = await UnitOfWork.Role.GetAll(x => x.UserId != null && x.UserId.Equals(userId));
            // Returns null, not an empty list, when the user has no roles, so callers must check
            // for null.
            if (!all.Any())
            {
                return null;
            }
            List<RoleNameOnlyDto> roles = [];
            foreach (var role in all)
            {
                // The name falls back from DisplayName to the system Name and then to an empty
                // string.
                roles.Add(new RoleNameOnlyDto() { Name = role.DisplayName ?? role.Name ?? string.Empty, Id = role.Id });
            }

            return roles;
        }


        public bool IsExist(string roleName, string userId)
        {
            // Compares DisplayName case-insensitively, and only within this user's roles.
            return UnitOfWork.Role.GetQueryable(x => x.UserId != null && x.UserId.Equals(userId) && x.DisplayName != null && x.DisplayName.ToLower().Equals(roleName.ToLower())).Any();
        }


        public async Task<bool> AddRole(Models.VM.RoleVM vm, string userId)
        {
            bool status = false;
            // Here the random suffix is joined with no separator, while UpdateRole inserts an
            // underscore.
            var systemName = vm.Name + GeneralHelper.GenerateRandomAlphanumericString(5);
            while (await roleManager.FindByNameAsync(systemName) != null)
            {
                systemName = vm.Name + GeneralHelper.GenerateRandomAlphanumericString(5);
            }
            var _role = new Role()
            {
                Name = systemName,
                NormalizedName = systemName.ToUpper(),
                UserId = userId,
                Created_at = DateTime.UtcNow,
                DisplayName = vm.Name
            };
            UnitOfWork.Role.Add(_role);
            // The role is saved before its access rows are added. The returned status reflects
            // only the second save, so the role row is already stored even if that save fails.
            await UnitOfWork.SaveChangesAsync();
            if (vm?.RoleAccess != null && vm.RoleAccess.Any())
            {
                foreach (var item in vm.RoleAccess)
                {
                    UnitOfWork.RoleAccess.Add(new RoleAccess() { AccessId = item.Id, RoleId = _role.Id, IsCreate = item.IsCreate, IsDelete = item.IsDelete, IsUpdate = item.IsUpdate, IsView = item.IsView });
                }
            }
            status = await UnitOfWork.SaveChangesAsync();

            return status;
        }


        public async Task<bool> UpdateRole(Models.VM.RoleVM vm, string userId)
        {
            bool status = false;
            var role = await UnitOfWork.Role.GetQueryable(x => x.UserId != null && x.UserId.Equals(userId) && x.Id.Equals(vm.Id))
                        .Include(x => x.RoleAccesses)
                        .FirstOrDefaultAsync();
            if (role is null)
            {
                return status;
            }
            // A new system name is generated only when the display text actually changes. Keeping
            // the same name leaves Name and NormalizedName as they were.
            if (role.DisplayName is null || !role.DisplayName.Equals(vm.Name))
            {
                var systemName = vm.Name + "_" + GeneralHelper.GenerateRandomAlphanumericString(5);
                while (await roleManager.FindByNameAsync(systemName) != null)
                {
                    systemName = vm.Name + "_" + GeneralHelper.GenerateRandomAlphanumericString(5);
                }
                role.Name = systemName;
                role.NormalizedName = systemName.ToUpper();
                role.DisplayName = vm.Name;
                UnitOfWork.Role.Update(role);
            }
            // Accesses are replaced wholesale only when the view model supplies a non-empty list.
            // A null or empty list leaves the existing accesses as they are rather than clearing
            // them.
            if (vm?.RoleAccess != null && vm.RoleAccess.Any())
            {
                if (role.RoleAccesses?.Any() == true)
                {
                    foreach (var item in role.RoleAccesses)
                    {
                        UnitOfWork.RoleAccess.Delete(item);
                    }
                }
                foreach (var item in vm.RoleAccess)
                {
                    UnitOfWork.RoleAccess.Add(new RoleAccess() { AccessId = item.Id, RoleId = role.Id, IsCreate = item.IsCreate, IsDelete = item.IsDelete, IsUpdate = item.IsUpdate, IsView = item.IsView });
                }
            }

            status = await UnitOfWork.SaveChangesAsync();

            return status;
        }

        public async Task<bool> DeleteRole(string id, string userId)
        {
            bool status = false;
            // Ownership is checked first, so a role belonging to another user is never deleted and
            // false is returned.
            var ownRole = await UnitOfWork.Role.Get(x => x.UserId != null && x.UserId.Equals(userId) && x.Id == id);
            if (ownRole is null)
            {
                return status;
            }
            var role = await UnitOfWork.Role.Get(x => x.Id == id);
            if (role is null)
            {
                status = false;
                return status;
            }
            // Access rows are marked for deletion together with the role and are removed in the
            // same save.
            if (role?.RoleAccesses != null && role.RoleAccesses.Any())
            {
                foreach (var item in role.RoleAccesses)
                {
                    UnitOfWork.RoleAccess.Delete(item);
                }
            }
            if (role != null)
            {
                UnitOfWork.Role.Delete(role);
            }
            status = await UnitOfWork.SaveChangesAsync();
            return status;
        }
        public async Task<RolesWithDisplayNameDto> GetRoleNameById(string id, string userId)
        {
            // The lookup is scoped to the owner. The result is passed to the Mapper whether or not
            // a role was found.
            var result = await UnitOfWork.Role.Get(x => x.UserId != null && x.Id.Equals(id) && x.UserId.Equals(userId));
            return Mapper.Map<RolesWithDisplayNameDto>(result);
        }


    }
}
