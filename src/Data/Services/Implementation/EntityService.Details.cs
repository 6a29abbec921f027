/*
 * Looks up user-entity rows through the unit of work and turns them into ids, emails, colors or
 * AutoMapper DTOs. Most lookups filter on the string EntityId, the owner's UserId or the numeric
 * Id. A miss returns null, an empty string or the Guid.Empty string, depending on the method.
 * GetAllDetailsByEntityId eager-loads the related data, maps it, then fills contact,
 * primary-address, avatar and rating fields by hand.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Constants;
using Microsoft.EntityFrameworkCore;
using Models.DB.CategoriesSpecialty;
using Models.DB.Users;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.User;
using Models.VM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    public partial class EntityService : BaseService, IEntityService
    {
        /// <summary>
        /// Returns the color of the first matching entity's category, or null when there is no
        /// entity or it has no category.
        /// </summary>
        public async Task<string> GetColorCodeForEntity(string entityId)
        {
            // Category is included so the null check below tests loaded data.
            var entity = await UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(entityId)).Include(x => x.Category).FirstOrDefaultAsync();
            if (entity == null || entity.Category == null)
            {
                return null;
            }
            return entity.Category.Color;
        }
        /// <summary>
        /// Returns null when no entity row matches entityId. Otherwise it maps the whole row, then
        /// overwrites and adds fields by hand.
        /// </summary>
        public async Task<UserEntityFullDetailsDto> GetAllDetailsByEntityId(string entityId, string userId)
        {
            var entity = await UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(entityId))
                .Include(x => x.Category)
                .ThenInclude(x => x.Specialties)
                .Include(x => x.Entity)
                .Include(x => x.EntityAddresses)
                .ThenInclude(x => x.EntityAddressSpecialties)
                .ThenInclude(x => x.EntitySpecialty)
                .Include(x=>x.EntityLocations)
                .Include(x=>x.CustomerSurvey)
                .ThenInclude(x=>x.CustomerSurveyQuestions)
                .FirstOrDefaultAsync();
            if (entity == null)
            {
                return null;
            }
            // The profile image from the linked Entity replaces the mapped value only when it is
            // non-empty.
            UserEntityFullDetailsDto vm = Mapper.Map<UserEntityFullDetailsDto>(entity);
            if (entity.Entity != null && !string.IsNullOrEmpty(entity.Entity.ProfileImage))
            {
                vm.ProfileImage = entity.Entity.ProfileImage;
            }
            vm.Categories = Mapper.Map<CategoriesVM>(entity.Category);
            // The nested category specialty list is cleared. The entity's own specialties come
            // from the next query instead, limited to its current category: with specialties in
            // categories 3 and 5 and CategoryId 5, only those in 5 are returned.
            vm.Categories?.Specialties = null;
            var es = await UnitOfWork.EntitySpecialty.GetAll(x => x.UserEntityId == entity.Id && x.Specialty.CategoryId == entity.CategoryId);
            vm.EntitySpecialties = Mapper.Map<EntitySpecialtyDto[]>(es);

            // Contact, address, avatar and rating fields are filled only when the linked Entity
            // was loaded. Without it, the DTO keeps just the mapped values.
            if (entity.Entity != null)
            {
                vm.Email = entity.Entity.Email;
                vm.FirstName = entity.Entity.FirstName;
                vm.LastName = entity.Entity.LastName;
                vm.EntityLinkId = entity.EntityLinkId;
                if (entity.EntityType == (int)EntityTypes.Entity)
                {
                    vm.EntityAddresses = entity.EntityAddresses.Select(x => new EntityAddressDto
                    {
                        AddressLine1 = x.AddressLine1,
                        AddressLine2 = x.AddressLine2,
                        Id = x.Id,
                        Index = x.Index,
                        Latitude = x.Latitude,
                        Longitude = x.Longitude,
                        City = x.City,
                        State = x.State,
                        County = x.County,
                    }).ToList();
                    // The primary address is the one with Index 0. If there is none, the text and
                    // coordinate fields become null and City, State and County fall back to 0.
                    vm.AddressLine1 = vm.EntityAddresses.FirstOrDefault(x => x.Index == 0)?.AddressLine1;
                    vm.AddressLine2 = vm.EntityAddresses.FirstOrDefault(x => x.Index == 0)?.AddressLine2;
                    vm.Latitude = vm.EntityAddresses.FirstOrDefault(x => x.Index == 0)?.Latitude;
                    vm.Longitude = vm.EntityAddresses.FirstOrDefault(x => x.Index == 0)?.Longitude;
                    vm.City = vm.EntityAddresses.FirstOrDefault(x => x.Index == 0)?.City ?? 0;
                    vm.State = vm.EntityAddresses.FirstOrDefault(x => x.Index == 0)?.State ?? 0;
                    vm.County = vm.EntityAddresses.FirstOrDefault(x => x.Index == 0)?.County ?? 0;

                }
                // Unlike the address branch, this check reads the mapped DTO's EntityType rather
                // than the row's.
                if (vm.EntityType == (int)EntityTypes.ServiceProvider)
                {
                    // Counts linked entity addresses whose ServiceProviderId equals the DTO's
                    // EntityId, using a synchronous query.
                    vm.LinkEntitiesCount = UnitOfWork.SPLinkedEntityAddress.Count(x => x.ServiceProviderId.Equals(vm.EntityId));
                }
                if (string.IsNullOrEmpty(vm.ProfileImage))
                {
                    var firstName = (vm.EntityType == (int)EntityTypes.Entity) ? vm?.FirstName?.Replace(" ", "+") : vm.FirstName;
                    var lastName = (vm?.LastName != null) ? $"+{vm?.LastName}" : string.Empty;
                    var nameParam = vm.FirstName != null ? firstName + lastName : vm?.Email?.Split("@")[0];
                    vm.ProfileImage = $"https://ui-avatars.com/api/?name={nameParam}";
                }
                // For each survey, takes the first service-provider question and keeps its Reviews
                // value when it is set.
                var ratings = entity.CustomerSurvey?
                        .Select(x => x.CustomerSurveyQuestions.Where(z => z.SurveyType == (int)SurveyType.ServiceProviderSurvey).FirstOrDefault())
                        .ToList()?
                        .Select(r => r?.Reviews)
                        .Where(r => r.HasValue)
                        .Select(r => r.Value)
                        .ToList();
                // Averages the reviews and caps the result at 5. Reviews 4 and 5 give a rating of
                // 4.5 and a count of 2. No surveys or no reviews give 0 and 0.
                var rating = (ratings != null && ratings.Any()) ? Math.Min(ratings.Average(),5) : 0;
                var ratingCount = (ratings != null && ratings.Any()) ? ratings.Count() : 0;

                vm.Rating = rating;
                vm.TotalRating = ratingCount;
            }
            return vm;
        }
        /// <summary>
        /// Matches on both owner and entity id, returning the numeric key or null.
        /// </summary>
        public long? GetUserEntityId(string entityId, string userId)
        {
            var entity = UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId)).FirstOrDefault();
            if (entity == null)
            {
                return null;
            }
            return entity.Id;
        }
        /// <summary>
        /// Has no owner filter, so a row owned by any user can match.
        /// </summary>
        public long? GetUserEntityId(string entityId)
        {
            var entity = UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(entityId)).FirstOrDefault();
            if (entity == null)
            {
                return null;
            }
            return entity.Id;
        }
        /// <summary>
        /// Maps the numeric Id back to the string EntityId. A miss returns the Guid.Empty string,
        /// not null.
        /// </summary>
        public string GetUserEntityIdById(int entityId)
        {
            var entity = UnitOfWork.UserEntity.GetQueryable(x => x.Id.Equals(entityId)).FirstOrDefault();
            if (entity == null)
            {
                return Guid.Empty.ToString();
            }
            return entity.EntityId;
        }
       
         
        
        /// <summary>
        /// Returns an empty string both when no row matches and when the User or its email is
        /// missing.
        /// </summary>
        public string GetUserEntityEmailById(int entityId)
        {
            var entity = UnitOfWork.UserEntity.GetQueryable(x => x.Id.Equals(entityId)).Include(e => e.User).FirstOrDefault();
            if (entity == null)
            {
                return string.Empty;
            }
            return entity?.User?.Email??"";
        }
        /// <summary>
        /// Entity and addresses are included before mapping so the mapper sees them.
        /// </summary>
        public async Task<UserEntityBasicDetails> GetEntityBasicDetailsById(string entityId)
        {
            var entity = await UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(entityId)).Include(x=>x.Entity).Include(x=>x.EntityAddresses).FirstOrDefaultAsync();
            if (entity == null)
            {
                return null;
            }
            return Mapper.Map<UserEntityBasicDetails>(entity);
        }
        /// <summary>
        /// Only rows owned by adminId match. Unlike the overload above, no related data is
        /// included.
        /// </summary>
        public async Task<UserEntityBasicDetails> GetEntityBasicDetailsById(string entityId,string adminId)
        {
            var entity = await UnitOfWork.UserEntity.Get(x => x.EntityId.Equals(entityId) && x.UserId.Equals(adminId));
            if (entity == null)
            {
                return null;
            }
            return Mapper.Map<UserEntityBasicDetails>(entity);
        }
        /// <summary>
        /// Ids with no row are simply absent from the result, and nothing arranges it to follow the
        /// input order.
        /// </summary>
        public async Task<UserEntityBasicDetails[]> GetEntitiesByIds(string[] entitiesIds)
        {
            var entities = await UnitOfWork.UserEntity.GetAll(x => entitiesIds.Contains(x.EntityId));
            var result = Mapper.Map<UserEntityBasicDetails[]>(entities);
            return result;
        }
        /// <summary>
        /// Returns every EntityId owned by ownerId, or an empty list when there are none.
        /// </summary>
        public async Task<List<string>> GetEntitiesIdsByOwnerIds(string ownerId)
        {
            var entities = await UnitOfWork.UserEntity.GetAll(x => x.UserId.Equals(ownerId));
            return entities.Select(x => x.EntityId).ToList();
        }
        /// <summary>
        /// Uses the same owner filter as above but returns mapped basic details instead of ids.
        /// </summary>
        public async Task<UserEntityBasicDetails[]> GetEntitiesByOwnerIds(string ownerId)
        {
            var entities = await UnitOfWork.UserEntity.GetAll(x => x.UserId.Equals(ownerId));
            var result = Mapper.Map<UserEntityBasicDetails[]>(entities);
            return result;
        }
    }
}
