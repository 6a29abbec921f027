/*
 * Reads, inserts and updates Tenant rows through the unit of work, saving right after each change
 * and returning the tenant's Guid Id.
 */
using Data.Services.Contract;
using Data.Services.BaseServices;
using Models.DB.Auth;
using Models.DB.Users;

namespace Data.Services.Implementation;
public class TenantService : BaseService, ITenantService
{
    /// <summary>
    /// Yields null when no tenant has the id.
    /// </summary>
    public async Task<Tenant> Get(Guid id) => await UnitOfWork.Tenant.Get(x => x.Id.Equals(id));

    public async Task<Guid> Add(Tenant model)
    {
      UnitOfWork.Tenant.Add(model);
      await UnitOfWork.SaveChangesAsync();
      return model.Id;
    }

    public async Task<Guid> Update(Tenant model)
    {
        UnitOfWork.Tenant.Update(model);
        await UnitOfWork.SaveChangesAsync();
        return model.Id;
    }
}
