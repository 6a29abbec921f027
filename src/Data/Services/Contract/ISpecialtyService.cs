/*
 * Declares specialties grouped under an int category id: bulk add and update from view model
 * arrays, single delete, delete-all for a tenant, and listing.
 */
using Models.DB.CategoriesSpecialty;
using Models.Dto.CategoriesSpecialty;
using Models.VM;

namespace Data.Services.Contract;

public interface ISpecialtyService
{
    Task<bool> AddRange(SpecialtyVM[] specialties, int categoryId, string userId);
    Task<bool> UpdateRange(SpecialtyVM[] specialties, int categoryId, string userId);
    Task<bool> Delete(long id, int catId, string userId);
    Task<bool> DeleteAll(int categoryId, Guid tenantId);
    Task<SpecialtyDto[]> GetAllByCategoryId(int categoryId, string userId);
}
