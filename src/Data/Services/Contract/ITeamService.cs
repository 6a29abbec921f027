/*
 * Declares a team listing that receives the Identity user and role managers from the caller, and
 * KPIs that return named counts of teams and pending invites.
 */
using Microsoft.AspNetCore.Identity;
using Models;
using Models.DB.Roles;
using Models.DB.Users;
using System;
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface ITeamService
    {
        Task<SearchPage> GetAll(string userId, UserManager<User> userManager, RoleManager<Role> roleManager, SearchPage search);
        (int totalTeams, int pendingInvites) GetKPIs(Guid tenantId, string parentId);
    }
}
