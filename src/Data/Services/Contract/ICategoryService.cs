/*
 * Declares the category contract, where most members take a tenant Guid so each read and write is
 * scoped to one tenant, while the color lookups take none. GetAll is overloaded: one returns a
 * plain list and the other fills a SearchPage using a timezone. CheckDuplicate is synchronous and
 * returns nothing.
 */
using Models;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.DB.CategoriesSpecialty;
using Models.VM;

namespace Data.Services.Contract;
public interface ICategoryService
{
    Task<int> Add(CategoryDto dto, Guid tenantId, string createdById);
    Task<bool> Delete(int id, Guid tenantId);
    Task<CategoryDto> Get(int id, Guid tenantId);
    Task<CategoryKPIsDto> GetKPIs(string adminId, string UserIdOrParentId, DateTime? from = null, DateTime? to = null);
    Task<List<CategoryDto>> GetAll(Guid tenantId);
    Task<List<CategoriesVM>> GetAllVM(Guid tenantId);
    Task<List<CategoryColor>> GetAllColors();
    Task<CategoryColor> GetColorById(int id);
    Task<SearchPage> GetAll(Guid tenantId, SearchPage search, string timezone);
    Task<bool> Update(CategoryDto dto, Guid tenantId);
    Task<CategoryDto> GetByName(Guid tenantId, string categoryName);

    Task<string> GetCategoryToAllAssociatedEntities(int id);

    Task GetSpecialtiesToAllAssociatedEntities(int[] ids);

    void CheckDuplicate(Guid tenantId, string name, int? id = null);
}
