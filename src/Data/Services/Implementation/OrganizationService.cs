/*
 * Creates, edits, deletes and lists a user's organizations through BaseService's UnitOfWork and
 * Mapper, with most lookups scoped by UserId. The view-model Add generates an unused NetworkId,
 * saves the organization to obtain its Id, then links specialties to that Id in a second save. The
 * view-model Update finds the row by its entity id and can replace its specialties. The dto-based
 * methods map straight to the stored row.
 */
using Data.Services.Contract;
using Data.Services.BaseServices;
using Models.DB.Organizations;
using Models.Dto;
using Models;
using Data.Utility.Helpers;
using Models.VM;
using Models.DB.CategoriesSpecialty;
using Microsoft.EntityFrameworkCore;

namespace Data.Services.Implementation
{
    public class OrganizationService : BaseService, IOrganizationService
    {
        public async Task<int> Add(OrganizationVM vm, string userId, string organizationId)
        {

            var networkId = string.Empty;
            var isTaken = false;
            // Draws "ERP" plus five random alphanumeric characters and retries until no stored
            // organization has that NetworkId, one lookup per try.
            do
            {
                networkId = "ERP" + GeneralHelper.GenerateRandomAlphanumericString(5);
                var network = await UnitOfWork.Organization.Get(x => x.NetworkId.Equals(networkId));

                isTaken = network != null;


            } while (isTaken);




            // Fields are copied by hand, so a new OrganizationVM field is not stored until it is
            // added here and in Update; organizationId goes into OrganizationEntityId.
            var model = new Organization
            {
                AddressLine2 = vm.AddressLine2,
                AddressLine1 = vm.AddressLine1,
                CategoryId = vm.CategoryId,
                Rating = vm.Rating,
                OrganizationEntityId = organizationId,
                UserId = userId,
                Latitude = vm.Latitude,
                Longitude = vm.Longitude,
                AttachmentId = vm.attachmentId ?? null,
                LocationId = vm.LocationId,
                Phone = vm.Phone,
                CountryCode = vm.CountryCode,
                NetworkId = networkId
            };

            UnitOfWork.Organization.Add(model);

            // This save runs before the specialties so that model.Id holds the stored key used as
            // each EntitySpecialty's UserEntityId.
            await UnitOfWork.SaveChangesAsync();

            // Add Entity specialty
            if (vm.SpecialtyIds.Any())
            {
                foreach (var id in vm.SpecialtyIds)
                {
                    UnitOfWork.EntitySpecialty.Add(new EntitySpecialty
                    {
                        UserEntityId = model.Id,
                        SpecialtyId = id
                    });
                }
            }

            await UnitOfWork.SaveChangesAsync();


            return model.Id;
        }

        public async Task<OrganizationDto> Get(int id, string userId)
        {
            var data = await UnitOfWork.Organization.Get(x => x.UserId.Equals(userId) && x.Id == id);
            return Mapper.Map<OrganizationDto>(data);
        }

        public async Task<List<OrganizationDto>> GetAll(string userId)
        {
            var result = await UnitOfWork.Organization.GetAll(x => x.UserId.Equals(userId));

            return Mapper.Map<List<OrganizationDto>>(result);

        }

        /// <summary>
        /// Matches on owner and OrganizationEntityId rather than Id, returns null when none is
        /// found, and otherwise returns the Id after saving.
        /// </summary>
        public async Task<int?> Update(OrganizationVM vm, string userId, string entityId)
        {
            var startegy = (await UnitOfWork.Organization.Get(x => x.UserId.Equals(userId) && x.OrganizationEntityId.Equals(entityId)));

            if (startegy == null) return null;

            startegy.AddressLine1 = vm.AddressLine1;
            startegy.AddressLine2 = vm.AddressLine2;
            startegy.CategoryId = vm.CategoryId;
            startegy.Rating = vm.Rating;
            startegy.Latitude = vm.Latitude;
            startegy.Longitude = vm.Longitude;
            startegy.Phone = vm.Phone;
            startegy.CountryCode = vm.CountryCode;

            startegy.AttachmentId = vm.attachmentId ?? null;
            startegy.LocationId = vm.LocationId;


            UnitOfWork.Organization.Update(startegy);

            // Update specialty

            if (vm.SpecialtyIds.Any())
            {
                // Remove existing one
                var specialties = await UnitOfWork.EntitySpecialty.GetAll(x => x.UserEntityId == startegy.Id);
                // Old links are deleted and new ones added in one unit of work, so the single save
                // below applies both; an empty SpecialtyIds list leaves current specialties in
                // place.
                foreach (var specialty in specialties)
                {
                    UnitOfWork.EntitySpecialty.Delete(specialty);
                }

                // Update with the new changes
                foreach (var id in vm.SpecialtyIds)
                {
                    UnitOfWork.EntitySpecialty.Add(new EntitySpecialty
                    {
                        UserEntityId = startegy.Id,
                        SpecialtyId = id
                    });
                }
            }

            await UnitOfWork.SaveChangesAsync();

            return startegy.Id;

        }

        public async Task<int> Add(OrganizationDto dto, string userId)
        {
            var model = Mapper.Map<Organization>(dto);
            // Id is reset to 0 so an Id carried in the dto is not used as the new row's key; the
            // stored key is read back after saving.
            model.Id = 0;
            model.UserId = userId;
            UnitOfWork.Organization.Add(model);
            await UnitOfWork.SaveChangesAsync();
            return model.Id;
        }

        public async Task<bool> Update(OrganizationDto dto, string userId)
        {
            var organization = await UnitOfWork.Organization.Get(x => x.UserId.Equals(userId) && x.Id == dto.Id);
            if (organization == null) return false;
            // Mapping onto the loaded row overwrites its fields from the dto; UserId is set again
            // afterwards so the row stays with the caller.
            Mapper.Map(dto, organization);
            organization.UserId = userId;
            UnitOfWork.Organization.Update(organization);
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<bool> Delete(int id, string userId)
        {
            var organization = await UnitOfWork.Organization.Get(x => x.UserId.Equals(userId) && x.Id == id);
            if (organization == null) return false;
            UnitOfWork.Organization.Delete(organization);
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<OrganizationDto> Details(int id)
        {
            // Unlike Get, this reads by Id alone with no owner check.
            var data = await UnitOfWork.Organization.Get(x => x.Id == id);
            return Mapper.Map<OrganizationDto>(data);
        }

        public async Task<SearchPage> GetAll(string userId, SearchPage search)
        {
            var data = UnitOfWork.Organization.GetQueryable(x => x.UserId.Equals(userId));
            if (!string.IsNullOrEmpty(search.SearchTerm))
            {
                // Matches NetworkId as a case-insensitive substring, so "erp" finds every
                // generated id.
                data = data.Where(x => x.NetworkId.ToLower().Contains(search.SearchTerm.ToLower()));
            }
            // Newest Id first; 11 matches with PageSize 5 give 3 pages.
            var res = await data.OrderByDescending(x => x.Id).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();
            search.TotalCount = data.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            search.Data = Mapper.Map<List<OrganizationDto>>(res);
            return search;
        }
    }

}
