/*
 * Declares adding, updating and getting tenants; add and update each return a Guid.
 */
using Models.DB.Users;
using System;
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface ITenantService
    {
        Task<Guid> Update(Tenant model);
        Task<Guid> Add(Tenant model);
        Task<Tenant> Get(Guid id);
    }
}
