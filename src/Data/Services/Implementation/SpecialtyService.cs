/*
 * Manages specialties under a category: bulk add and rename, single and whole-category delete, and
 * listing mapped to DTOs; each write method queues its changes in the unit of work and commits
 * them with one SaveChangesAsync call.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Models.DB.CategoriesSpecialty;
using Models.Dto.CategoriesSpecialty;
using Models.VM;

namespace Data.Services.Implementation;

public class SpecialtyService : BaseService, ISpecialtyService
{

	public async Task<bool> AddRange(SpecialtyVM[] specialties, int categoryId , string userId)
	{
		// Entries with null or empty names are skipped; the rest are saved together.
		foreach (var s in specialties)
			if (!string.IsNullOrEmpty(s.Name))
				UnitOfWork.Specialty.Add(new Specialty { Name = s.Name, UserId = userId, CategoryId = categoryId});

			return await UnitOfWork.SaveChangesAsync();
	}

	public async Task<bool> UpdateRange(SpecialtyVM[] specialties, int categoryId, string userId)
	{
		foreach (var s in specialties)
		{
			if (!string.IsNullOrEmpty(s.Name))
			{
				// Each lookup also matches user and category, so ids outside them are left
				// unchanged; one query runs per named entry.
				Specialty? old = await UnitOfWork.Specialty
											.Get(x => x.Id == s.Id && x.UserId.Equals(userId) && x.CategoryId == categoryId);

				if (old is not null)
				{
					old.Name = s.Name;

					UnitOfWork.Specialty.Update(old);
				}
			}
		}

		return await UnitOfWork.SaveChangesAsync();
	}

	public async Task<bool> DeleteAll(int categoryId, Guid tenantId)
	{
		// Scoped by tenant, not user; specialties are loaded with the category so each can be
		// deleted.
		var category = await UnitOfWork.Category.GetQueryable(x => x.Id == categoryId && x.TenantId.Equals(tenantId)).Include(x => x.Specialties).FirstOrDefaultAsync();

		// A missing category or one with no specialties returns false without saving.
		if (category is not null && 
			category.Specialties?.Any() == true)
		{
			foreach (var specialty in category.Specialties)
				UnitOfWork.Specialty.Delete(specialty);

			return await UnitOfWork.SaveChangesAsync();
		}

		return false;
	}

	public async Task<bool> Delete(long id, int catId, string userId)
	{
		Specialty? specialty = await UnitOfWork.Specialty.Get(x => x.Id == id
																&& x.CategoryId == catId 
																&& x.UserId.Equals(userId));

		// A missing specialty is not an error; the save still runs.
		if (specialty is not null)
			UnitOfWork.Specialty.Delete(specialty);

		return await UnitOfWork.SaveChangesAsync();
	}

	public async Task<SpecialtyDto[]?> GetAllByCategoryId(int categoryId, string userId)
	{
		var specialties = await UnitOfWork.Specialty
								   .GetAll(x => x.CategoryId == categoryId 
										   && x.UserId.Equals(userId));

		return Mapper.Map<SpecialtyDto[]?>(specialties);
	}
}
