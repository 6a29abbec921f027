/*
 * Declares role operations, mostly scoped by a string user id: lookups by name or id, an existence
 * check, add, update, delete, and two GetAll overloads. One GetAll returns a name-only list and
 * the other fills a paged search using a timezone. IsExist is the only synchronous member.
 */
using Microsoft.AspNetCore.Identity;
using Models;
using Models.DB.Roles;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.Roles;
using Models.VM;

namespace Data.Services.Contract;
public interface IRoleService
{
    Task<RoleDto> GetByName(string name);
    Task<List<RoleNameOnlyDto>> GetAll(string userId);
    bool IsExist(string roleName, string userId);
    Task<bool> AddRole(RoleVM vm, string userId);
    Task<bool> UpdateRole(RoleVM vm, string userId);
    Task<bool> DeleteRole(string id, string userId);
    Task<RolesWithDisplayNameDto> GetRoleNameById(string id, string userId);
    Task<SearchPage> GetAll(string userId, SearchPage search,string timezone);
}
