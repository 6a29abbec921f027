/*
 * Declares entity location operations. Add takes a tenant Guid and a creator id and returns a
 * long. Update identifies the row by entity id alone. Listing and KPIs take admin ids.
 */
using Models;
using Models.Dto;

namespace Data.Services.Contract;

public interface IEntityLocationService
{
    Task<long> Add(Guid tenantId, int city, int state, int county, string location, long entityId, string createdById);
    Task<bool> Update(int city, int state, int county, string location, long entityId);
    Task<SearchPage> GetAll(string Admin, SearchPage search, string timezone);
    Task<EntityLocationsKPIsDto> GetKPIs(Guid TenantId, string adminId, DateTime? from = null, DateTime? to = null);
}
