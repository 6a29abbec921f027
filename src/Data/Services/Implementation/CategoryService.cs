/*
 * Manages tenant-scoped categories and their specialties: it creates, reads, pages, updates and
 * deletes them, and computes two KPI values from referrals and user entities. Queries go through
 * the inherited UnitOfWork repositories, and entities become DTOs or view models through the
 * inherited Mapper. Most methods filter by tenantId, so another tenant's category reads as absent.
 * The checks run before delete or save signal failure by throwing a plain Exception with a
 * readable message instead of returning a result.
 */
using AutoMapper;
using Data.Services.Contract;
using Data.Services.BaseServices;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.CategoriesSpecialty;
using Models.Dto.CategoriesSpecialty;
using Newtonsoft.Json.Linq;
using System.Text;

using System.Linq;
using Models.VM;
using Models.Dto;
using Data.Utility.Helpers;
namespace Data.Services.Implementation
{
    public class CategoryService : BaseService, ICategoryService
    {
        public async Task<CategoryKPIsDto> GetKPIs(string adminId, string UserIdOrParentId, DateTime? fromDate, DateTime? toDate)
        {
            // Finds the ReferToId that this user or parent referred to most often inside the
            // optional date window. A null bound leaves that side open. For example, referrals to
            // A, B and A give A. The result is null when nothing matches.
            var topReferTo = UnitOfWork.InOutBound.GetQueryable(x => UserIdOrParentId.Equals(x.ReferById) &&
            ((fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate)))
                .Select(y => y.ReferToId).GroupBy(x => x).OrderByDescending(x => x.Count()).Select(o => new { Id = o.Key }).FirstOrDefault();

            string TopCategoryByReferral = "";

            if (topReferTo != null)
            {
                // ToArray runs the query before FirstOrDefault. If several user entities share the
                // EntityId, the first row returned supplies the category name; if there are none,
                // the value is null.
                TopCategoryByReferral = UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(topReferTo.Id)).Include(x=>x.Category).Select(y=>y.Category.Name).ToArray().FirstOrDefault();
            }


            // This query is not run here. It stays an IQueryable so that GetTopCategoryAsync can
            // add its grouping and run everything as one database query.
            var userEntities = UnitOfWork.UserEntity.GetQueryable(x => x.UserId == adminId && ((fromDate == null || x.Created_at >= fromDate) && (toDate == null || x.Created_at <= toDate)));

            var data=  new CategoryKPIsDto()
            {
                TopCategoryByReferral = TopCategoryByReferral,
                TopCategoryInNetwork = await GetTopCategoryAsync(userEntities),
            };

            return data;
        }

        private async Task<string> GetTopCategoryAsync(IQueryable<Models.DB.Users.UserEntity> userEntities)
        {
            // Groups by category name and keeps the name with the largest count. For example,
            // three entities in X and one in Y give X.
            var mostUsedCategory = await userEntities.Include(x => x.Category)
                                      .GroupBy(x => x.Category.Name)
                                      .Select(g => new
                                      {
                                          Name = g.Key,
                                          Count = g.Count()
                                      }).OrderByDescending(g => g.Count).Select(g => g.Name).FirstOrDefaultAsync();

            // Returns an empty string when nothing matched, so the KPI DTO never carries null for
            // this value.
            return mostUsedCategory ?? "";
        }
        public async Task<int> Add(CategoryDto dto, Guid tenantId, string createdById)
        {
            // Tenant and creator come from the arguments and overwrite anything the mapping set.
            var model = Mapper.Map<Category>(dto);
            model.TenantId = tenantId;
            model.CreatedById = createdById;
            UnitOfWork.Category.Add((model));
            await UnitOfWork.SaveChangesAsync();
            // The Id is read after saving so that it holds the key assigned on insert.
            return model.Id;
        }

        public async Task<bool> Delete(int id, Guid tenantId)
        {
            // Specialties are loaded so they can be removed in the same save. Returns false when
            // the tenant has no category with this id.
            var category = await UnitOfWork.Category.GetQueryable(x => x.Id == id && x.TenantId.Equals(tenantId)).Include(x => x.Specialties).FirstOrDefaultAsync();
            if (category != null)
            {
                // The specialties are deleted explicitly, and both deletions are committed by the
                // one SaveChangesAsync call.
                UnitOfWork.Specialty.DeleteRange(category.Specialties.ToArray());
                UnitOfWork.Category.Delete(category);
                return await UnitOfWork.SaveChangesAsync();
            }
            return false;
        }

        public async Task<CategoryDto> Get(int id, Guid tenantId)
        {
            var model = await UnitOfWork.Category.GetQueryable(x => x.Id == id && x.TenantId.Equals(tenantId)).Include(x => x.Specialties).FirstOrDefaultAsync();
            return Mapper.Map<CategoryDto>(model);
        }

        public async Task<List<CategoryDto>> GetAll(Guid tenantId)
        {
            var list = await UnitOfWork.Category.GetAll(x => x.TenantId.Equals(tenantId));
            return Mapper.Map<List<CategoryDto>>(list);
        }
        public async Task<List<CategoriesVM>> GetAllVM(Guid tenantId)
        {
            // Unlike GetAll, this loads Specialties so the view models can include them.
            var list = await UnitOfWork.Category.GetQueryable(x => x.TenantId.Equals(tenantId)).Include(x => x.Specialties).AsQueryable().ToListAsync();
            return Mapper.Map<List<CategoriesVM>>(list);
        }

        public async Task<List<CategoryColor>> GetAllColors()
        {
            // Colors are not filtered by tenant.
            return await UnitOfWork.CategoryColor.GetAll(x => true);
        }

        public async Task<CategoryColor> GetColorById(int id)
        {
            return await UnitOfWork.CategoryColor.Get(x => x.Id == id);
        }
        public async Task<SearchPage> GetAll(Guid tenantId, SearchPage search, string timezone)
        {
            // CreatedBy is included because the ManagedBy filter and the DTO mapping both read it.
            var categories = UnitOfWork.Category.GetQueryable(x => x.TenantId.Equals(tenantId)).Include(x => x.CreatedBy).Include(x => x.Specialties).AsQueryable();
            // If the tenant has no categories, search comes back unchanged, with Data and the
            // paging fields still holding their incoming values.
            if (categories.Any())
            {

                if (!string.IsNullOrEmpty(search.SearchTerm))
                {
                    // If FilterBy matches no SearchFilter case, the search term is ignored and the
                    // list stays unfiltered.
                    switch (search.FilterBy)
                    {
                        case (int)SearchFilter.CategoryName:
                            // Lowercasing both sides makes this a case-insensitive substring
                            // match.
                            categories = categories.Where(x => x.Name.ToLower().Contains(search.SearchTerm.ToLower()));
                            break;
                        case (int)SearchFilter.SpecialityName:
                            categories = categories.Where(x => x.Specialties.Any(x=>x.Name.ToLower().Contains(search.SearchTerm.ToLower())));
                            break;
                        case (int)SearchFilter.ManagedBy:
                            // Matches when the term appears in the creator's first or last name.
                            // Categories with no creator never match.
                            categories = categories.Where(x => x.CreatedBy != null &&
                            (x.CreatedBy.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) ||
                            (x.CreatedBy.LastName != null && x.CreatedBy.LastName.ToLower().Contains(search.SearchTerm.ToLower()))
                            ));
                            break;
                        default:
                            break;
                    }
                }
                // Pages are 1-based and newest first. For example, CurrentPage 3 with PageSize 10
                // skips 20 rows and takes 10.
                var data = await categories.OrderByDescending(x => x.Created_at).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();
                // The count runs as a separate query over the filtered set, not over the page.
                search.TotalCount = categories.Count();
                // For example, 25 rows with PageSize 10 give 2.5, which rounds up to 3 pages, so
                // HasNext is true on pages 1 and 2.
                search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
                search.HasNext = (search.CurrentPage < search.TotalPages);
                search.HasPrevious = (search.CurrentPage > 1);
                var list = Mapper.Map<List<CategoryDto>>(data);
                foreach (var category in list)
                {
                    // Created_at is shifted by TimeZoneConverter using the caller's timezone
                    // argument.
                    category.Created_at = TimeZoneConverter.ConvertToTimezone(category.Created_at, timezone);
                    if (category.Specialties?.Any() == true)
                    {
                        // Numbers each category's specialties 1, 2, 3 in list order, starting
                        // again at 1 for each category.
                        foreach (var numbered in category.Specialties.Select((specialty, index) => new { i=index+1,value=specialty }))
                        {
                            numbered.value.Index = numbered.i;
                        }
                    }
                }
                search.Data = list;
            }
            return search;
        }

        public async Task<bool> Update(CategoryDto dto, Guid tenantId)
        {
            // Only Name and Color are copied from the dto, and a null Color is stored as an empty
            // string. Returns false when the tenant has no such category.
            var category = await UnitOfWork.Category.Get(x => x.Id == dto.Id && x.TenantId.Equals(tenantId));
            if (category != null)
            {
                category.Name = dto.Name;
                category.Color=dto.Color??string.Empty;

                UnitOfWork.Category.Update(category);
                return await UnitOfWork.SaveChangesAsync();
            }
            return false;
        }

        public async Task<CategoryDto> GetByName(Guid tenantId, string categoryName)
        {
            // Finds the name case-insensitively within the tenant.
            var category = await UnitOfWork.Category.Get(x => x.TenantId.Equals(tenantId) && x.Name.ToLower().Equals(categoryName.ToLower()));
            return Mapper.Map<CategoryDto>(category);
        }


        public async Task<string> GetCategoryToAllAssociatedEntities(int id)
        {
            // Looks the category up by id alone, without a tenant filter. Returns its name only
            // when no user entity uses it.
            var category = await UnitOfWork.Category.Get(x=>x.Id== id);
            if (category == null)
            {
                throw new Exception("Category not found");
            }

            // Counts every UserEntity row with this CategoryId, whatever its status.
            var userEntities = await UnitOfWork.UserEntity.GetAll(x => x.CategoryId==id);
            if (userEntities!=null && userEntities.Any())
            {
                throw new Exception($"Cannot delete category. It is associated with {userEntities.Count()} entities.");
            }
            return category.Name;
        }


        public async Task GetSpecialtiesToAllAssociatedEntities(int[] ids)
        {

            // Only links whose entity exists and is not in Deleted status block deletion.
            var entitySpecialties = await UnitOfWork.EntitySpecialty.GetQueryable(x => ids.Contains(x.SpecialtyId) && x.UserEntity!=null && x.UserEntity.Entity!=null && x.UserEntity.Entity.Status!=(int)Data.Utility.Constants.UserStatus.Deleted).Include(x => x.Specialty).ToListAsync();
            // Returns normally when no active link exists; any other result goes on to build the
            // error message.
            if (entitySpecialties!=null && !entitySpecialties.Any())
            {
                return;
            }
            List<IGrouping<int, EntitySpecialty>> specialtyGroups = entitySpecialties.GroupBy(x => x.SpecialtyId).ToList();
            var data = new StringBuilder();
            foreach (var specialtyGroup in specialtyGroups)
            {
                // Adds one clause per specialty. For example, two links to specialty S add "S is
                // associated  with 2 entities,".
                data.Append($"{specialtyGroup.Select(x=>x.Specialty.Name).FirstOrDefault()} is associated " +
                               $" with {specialtyGroup.Count()} entities,");
            }

            // Whenever a link exists the method ends here, so callers treat a normal return as
            // permission to delete.
            throw new Exception($"Cannot delete Specialties. This {data}.");
        }

        public void CheckDuplicate(Guid tenantId, string name, int? id = null)
        {
            // Checks the name case-insensitively within the tenant.
            var model = UnitOfWork.Category.GetQueryable(x => x.TenantId.Equals(tenantId) && x.Name.ToLower().Equals(name.ToLower()));
            if (id.HasValue)
            {
                // On update, the record's own id is excluded so that keeping its current name is
                // not counted as a duplicate.
                model=model.Where(x=>x.Id!=id);
            }

            if (model.Any())
            {
                throw new Exception("Category name already exist");
            }
        }

    }
}
