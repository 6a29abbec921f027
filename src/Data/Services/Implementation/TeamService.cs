/*
 * Builds a paged, filtered list of the users whose ParentId is a given user, and computes team
 * counts. GetAll narrows a user query by status and by one search filter, resolves role-based
 * filters into sets of user ids through the identity UserManager, then sorts, pages and counts the
 * result. It maps the page to TeamDto and attaches a role summary to each member. GetKPIs counts
 * active members and the InOutBound records whose ReferById is a member.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Constants;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Models.DB.Users;
using Models.DB.Roles;
using Models.Dto;
using Models.Dto.Roles;
using static Data.Utility.Constants.Constants;
using System.Linq.Expressions;
using Models;

namespace Data.Services.Implementation;

public class TeamService : BaseService, ITeamService
{
    public async Task<SearchPage> GetAll(string userId, UserManager<User> userManager, RoleManager<Role> roleManager, SearchPage search)
    {
        var queryable = UnitOfWork.User.GetQueryable(x=> x.ParentId!=null && x.ParentId.Equals(userId));
        // A Status of 0 means no status filter; any other value must match exactly.
        if (search.Status != 0)
        {
            queryable = queryable.Where(x => x.Status == search.Status);
        }
        
        if (!string.IsNullOrEmpty(search.SearchTerm))
        {
            switch (search.FilterBy)
            {
                case (int)TeamFilterBy.Role:
                    // The search term is matched case-insensitively as a substring of the access
                    // names in RoleAccessList, giving the access ids to look for.
                    var rolesAccess = RoleAccesses.RoleAccessList
                        .Where(x => x.Name.ToLower().Contains(search.SearchTerm.ToLower()))
                        .Select(x => x.Id)
                        .ToList(); 
                    
                    if (rolesAccess.Any())
                    {

                        // Only roles owned by this user that grant at least one of the matched
                        // accesses are loaded.
                        var allRoles=await UnitOfWork.Role.GetAll(x=>x.RoleAccesses!=null && x.UserId!=null && x.UserId.Equals(userId) &&  x.RoleAccesses.Any(x2=>rolesAccess.Contains(x2.AccessId)));
                        // Roles without a DisplayName are dropped, and the internal Name is kept
                        // because GetUsersInRoleAsync looks roles up by that name.
                        var roleNames = allRoles
                            .Where(x => x.DisplayName != null)
                            .Select(x => x.Name).ToArray();

                        List<User> roleUsers = [];
                        foreach (var item in roleNames)
                        {
                            if (string.IsNullOrEmpty(item)) continue;
                            var users = await userManager.GetUsersInRoleAsync(item);
                            roleUsers.AddRange(users);
                        }

                        var userIds = roleUsers.Select(x => x.Id).ToArray();
                        queryable = queryable.Where(x => userIds.Contains(x.Id));
                    }
                    else
                    {
                        // When no access name matches, the filter yields an empty page instead of
                        // ignoring the search.
                        queryable = queryable.Where(x => false);
                    }
                    break;
                case (int)TeamFilterBy.Name:
                    // A member matches when either the first or the last name contains the term.
                    queryable = queryable.Where(x => x.FirstName != null && x.FirstName.ToLower().Contains(search.SearchTerm.ToLower())
                                                     || (x.LastName != null && x.LastName.ToLower().Contains(search.SearchTerm.ToLower())));
                    break;
                case (int)TeamFilterBy.Email:
                    queryable = queryable.Where(x => x.Email != null && x.Email.ToLower().Contains(search.SearchTerm.ToLower()));
                    break;
                case (int)TeamFilterBy.Level:
                {
                     // Here the search term is used directly as a role name; if the lookup returns
                     // null, no filter is applied.
                     var users = await userManager.GetUsersInRoleAsync(search.SearchTerm);
                    if (users != null)
                    {
                        var userIds = users.Select(x => x.Id).ToArray();
                        queryable = queryable.Where(x=>userIds.Contains(x.Id));
                    }
                    break;
                }
            }
        }

        // Sorting by FirstName and then Id gives a fixed order, so pages don't overlap. For
        // example, with CurrentPage 3 and PageSize 10, 20 rows are skipped and up to 10 are taken.
        var data = await queryable.OrderBy(x => x.FirstName).ThenBy(x => x.Id).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();
        // The count runs on the filtered query before paging, so it covers every match, not just
        // this page.
        search.TotalCount = queryable.Count();
        // For example, 25 matches with PageSize 10 give Ceiling(2.5) = 3 pages.
        search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
        search.HasNext = search.CurrentPage < search.TotalPages;
        search.HasPrevious = search.CurrentPage > 1;
        var teamDto = Mapper.Map<List<TeamDto>>(data);
        foreach (var item in data)
        {
            var roles = await userManager.GetRolesAsync(item);
            foreach (var role in roles)
            {
                // If a member holds several roles, each one found overwrites Roles, so the summary
                // shows the last role found.
                var roleData = await roleManager.FindByNameAsync(role);
                if (roleData != null)
                {
                    var member = teamDto.FirstOrDefault(x => x.Id.Equals(item.Id));
                    if (member != null)
                    {
                        member.Roles=new RoleDto()
                        {
                            Name = roleData.DisplayName,
                            Id=roleData.Id,
                            RoleAccesses = Mapper.Map<Models.Dto.Roles.RoleAccessDto[]>(roleData.RoleAccesses)
                        };
                    }
                }
            }
        }

        search.Data = teamDto;
        return search;
    }
    
    public (int totalTeams, int pendingInvites) GetKPIs(Guid tenantId, string parentId)
    {
        // Fetch team counts directly from the database
        var teamQuery = UnitOfWork.User.GetQueryable(x => x.TenantId.Equals(tenantId) && x.ParentId!=null && x.ParentId.Equals(parentId));
        // Only active members are counted, but the id list below is built from every member
        // whatever their status.
        var totalTeams = teamQuery.Count(x=>x.Status == ActiveStatus.Active);
    
        // Fetch invite counts for the team members
        var teamIds = teamQuery.Select(x => x.Id).ToArray();
        // Counts the InOutBound records whose ReferById belongs to any member of the unfiltered
        // team query.
        var pendingInvites = UnitOfWork.InOutBound.Count(x => teamIds.Contains(x.ReferById));
    
        return (totalTeams, pendingInvites);
    }

}
