/*
 * Removes a user's link to an entity along with the rows tied to it, changes the linked entity's
 * status, and reads entity addresses and their specialty names as DTOs. Delete and ChangeStatus
 * both find the UserEntity row by the pair of user id and entity id and throw if there is none.
 * They stage their changes through UnitOfWork repositories, commit with one SaveChangesAsync call
 * at the end, and return the row's EntityType cast to the enum. Search is a private helper that
 * resolves a name from an in-memory tree of states, counties and cities.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility;
using Data.Utility.Constants;
using Microsoft.Extensions.Localization;
using Models.DB.CustomFields;
using Models.DB.Users;
using Models.Dto.CustomFields;
using Models.Dto.User;
using Models.VM;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Microsoft.Extensions.Configuration;
using Data.Utility.Helpers;
using Models.DB.CategoriesSpecialty;
using Models.Dto.CategoriesSpecialty;
using Models.DB.Surveys;
using Models.Dto.Surveys;

namespace Data.Services.Implementation;

public partial class EntityService : BaseService, IEntityService
{

    #region Delete
    /// <summary>
    /// DeleteRange and Delete only stage removals, so nothing is written until the single
    /// SaveChangesAsync near the end. Some lookups match on entityId, the entity's own string id.
    /// Others match on userEntity.Id, the numeric id of the link row.
    /// </summary>
    public async Task<EntityTypes> Delete(string entityId, string userId)
    {
        var userEntity = await UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId))
            .Include(x => x.Entity).FirstOrDefaultAsync();

        // A plain Exception is thrown when this user has no link to this entity, so nothing is
        // staged or saved.
        if (userEntity == null) throw new Exception("User not found");

        // When the Entity navigation did not load, nothing is deleted, but SaveChangesAsync still
        // runs and the EntityType is still returned.
        if(userEntity.Entity != null)
        {
            // Clients are matched on entityId, the entity's id, not on the caller's userId.
            var customers = await UnitOfWork.Client.GetAll(x => x.UserId.Equals(entityId));
            if (customers != null && customers.Any())
            {
                UnitOfWork.Client.DeleteRange(customers.ToArray());
            }

            var customFields = await UnitOfWork.CustomFields.GetAll(x => x.UserId.Equals(entityId));
            if (customFields != null && customFields.Any())
            {
                UnitOfWork.CustomFields.DeleteRange(customFields.ToArray());
            }

            // Materials, notes, requests, specialties, addresses and locations belong to the link
            // row, so they are matched on its numeric Id.
            var materials = await UnitOfWork.Materials.GetAll(x => x.UserEntityId.Equals(userEntity.Id));
            if (materials != null && materials.Any())
            {
                UnitOfWork.Materials.DeleteRange(materials.ToArray());
            }

            var notes = await UnitOfWork.Notes.GetAll(x => x.UserEntityId.Equals(userEntity.Id));
            if (notes != null && notes.Any())
            {
                UnitOfWork.Notes.DeleteRange(notes.ToArray());
            }

            var roles = await UnitOfWork.Role.GetAll(x => x.UserId != null && x.UserId.Equals(entityId));
            if (roles != null && roles.Any())
            {
                UnitOfWork.Role.DeleteRange(roles.ToArray());
            }

            // Users whose ParentId is this entity are deleted outright, not detached.
            var childUsers = await UnitOfWork.User.GetAll(x => x.ParentId != null && x.ParentId.Equals(entityId));
            if (childUsers != null && childUsers.Any())
            {
                UnitOfWork.User.DeleteRange(childUsers.ToArray());
            }

            var settings = await UnitOfWork.Settings.GetAll(x => x.UserId != null && x.UserId.Equals(entityId));
            if (settings != null && settings.Any())
            {
                UnitOfWork.Settings.DeleteRange(settings.ToArray());
            }

            // Records where the entity is either the referrer or the referred side are removed.
            // Because && binds tighter than ||, the second pair of conditions groups correctly
            // even without parentheses.
            var inOutBounds = await UnitOfWork.InOutBound.GetAll(x =>
            (x.ReferTo != null && x.ReferToId.Equals(entityId)) ||
            x.ReferBy != null && x.ReferById.Equals(entityId));
            
            if (inOutBounds != null && inOutBounds.Any())
            {
                UnitOfWork.InOutBound.DeleteRange(inOutBounds.ToArray());
            }

            var requests = await UnitOfWork.EntityRequest.GetAll(x => x.UserEntityId.Equals(userEntity.Id));
            if (requests != null && requests.Any())
            {
                UnitOfWork.EntityRequest.DeleteRange(requests.ToArray());
            }

            var specialties = await UnitOfWork.EntitySpecialty.GetAll(x => x.UserEntityId.Equals(userEntity.Id));
            if (specialties != null && specialties.Any())
            {
                UnitOfWork.EntitySpecialty.DeleteRange(specialties.ToArray());
            }

            var entityAddresses = await UnitOfWork.EntityAddress.GetAll(x => x.UserEntityId != null && x.UserEntityId == userEntity.Id);
            if (entityAddresses != null && entityAddresses.Any())
            {
                UnitOfWork.EntityAddress.DeleteRange(entityAddresses.ToArray());
            }

            var entityFields = await UnitOfWork.EntityCustomFields.GetAll(x => x.EntityId != null && x.EntityId.Equals(entityId));
            if (entityFields != null && entityFields.Any())
            {
                UnitOfWork.EntityCustomFields.DeleteRange(entityFields.ToArray());
            }

            var links = await UnitOfWork.UserSocialLinks.GetAll(x => x.UserId != null && x.UserId.Equals(entityId));
            if (links != null && links.Any())
            {
                UnitOfWork.UserSocialLinks.DeleteRange(links.ToArray());
            }

            // Notifications the entity sent and notifications it received are both removed.
            var notifications = await UnitOfWork.Notification.GetAll(x => (x.NotifyBy != null && x.NotifyById.Equals(entityId)) ||
                (x.NotifyTo != null && x.NotifyToId.Equals(entityId)));
            if (notifications != null && notifications.Any())
            {
                UnitOfWork.Notification.DeleteRange(notifications.ToArray());
            }

            // Linked addresses exist only for service providers, so other entity types skip this
            // block.
            if (userEntity.EntityType == (int)EntityTypes.ServiceProvider)
            {
                var linkEntityAddresses = await UnitOfWork.SPLinkedEntityAddress.GetAll(x =>
                x.ServiceProviderId.Equals(userEntity.Id));
                if (linkEntityAddresses?.Any() == true)
                {
                    var addressSpecialty = new List<SPLinkedEntityAddressSpecialty>();
                    // One query runs per linked address, and the specialty rows found are
                    // collected into a single list for one DeleteRange call.
                    foreach (var address in linkEntityAddresses)
                    {
                        var specialty = await UnitOfWork.SPLinkedEntityAddressSpecialty.GetAll(x => address.Id == x.SPLinkedEntityAddressId);
                        addressSpecialty.AddRange(specialty);
                    }

                    // Specialty rows point to linked addresses through SPLinkedEntityAddressId, so
                    // they are staged for removal together with the addresses they reference.
                    UnitOfWork.SPLinkedEntityAddressSpecialty.DeleteRange(addressSpecialty.ToArray());
                    UnitOfWork.SPLinkedEntityAddress.DeleteRange(linkEntityAddresses.ToArray());
                }
            }

            var locations = await UnitOfWork.EntityLocation.GetAll(x => x.UserEntityId.Equals(userEntity.Id));
            if (locations != null && locations.Any())
            {
                UnitOfWork.EntityLocation.DeleteRange(locations.ToArray());
            }

            // Only the link row is removed here; the Entity user record it points to is not
            // deleted by this method.
            UnitOfWork.UserEntity.Delete(userEntity);

        }

        await UnitOfWork.SaveChangesAsync();

        // The deleted object is still held in memory, so its EntityType can be read after saving.
        return (EntityTypes)userEntity.EntityType;
    }

    #endregion
    #region ChangeStatus
    /// <summary>
    /// Status is written as given, with no range check. When Entity is null, the save still runs
    /// and only the EntityType is returned.
    /// </summary>
    public async Task<EntityTypes> ChangeStatus(string entityId, string userId, int status)
    {
        var userEntity = await UnitOfWork.UserEntity.Include(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId), x => x.Entity).FirstOrDefaultAsync();

        if (userEntity == null) throw new Exception("User not found");

        if(userEntity.Entity != null)
        {
            userEntity.Entity.Status = status;

        }

        await UnitOfWork.SaveChangesAsync();

        return (EntityTypes)userEntity.EntityType;
    }
    #endregion
    #region Service Provider
    public async Task<EntityAddressDto[]> GetAllUserAddresses(long userEntityId)
    {
        var addresses = await UnitOfWork.EntityAddress.GetAll(x => x.UserEntityId == userEntityId);
        return Mapper.Map<EntityAddressDto[]>(addresses);
    }
    /// <summary>
    /// The link row is found by its EntityId, and its EntityLink is projected. Missing names become
    /// empty, so FirstName "Ann" with no LastName gives "Ann " and no match gives a single space.
    /// </summary>
    public async Task<string> GetLinkedEntityNameForSP(string userId)
    {
        var entityUser = await UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(userId))
            .Include(x => x.EntityLink).Select(x => x.EntityLink).FirstOrDefaultAsync();

        return (entityUser?.FirstName ?? string.Empty) + " " + (entityUser?.LastName ?? string.Empty);
    }
    /// <summary>
    /// param is an id at the level chosen by searchStates, and the name of the first match is
    /// returned, or null when none matches. For County with param 7, the counties of all states are
    /// flattened and the name of the one with Id 7 is returned. Only the City branch tolerates a
    /// null states list.
    /// </summary>
    private string Search(int param, SearchStates searchStates, List<State> states)
    {
        switch (searchStates)
        {
            case SearchStates.State:
                return states.Where(state => state != null && state.Id == param).Select(x => x.Name).FirstOrDefault();

            case SearchStates.County:
                return states.Where(state => state != null)
                     .SelectMany(state => state.Counties ?? Enumerable.Empty<County>())
                     .Where(county => county != null && county.Id == param)
                     .Select(county => county.Name)
                     .FirstOrDefault();

            case SearchStates.City:
                return states?
                    .Where(state => state != null)
                    .SelectMany(state => state.Counties ?? Enumerable.Empty<County>())
                    .Where(county => county != null)
                    .SelectMany(county => county.Cities ?? Enumerable.Empty<City>())
                    .Where(city => city != null && city.Id == param)
                    .Select(city => city.Name)
                    .FirstOrDefault();
            default:
                return string.Empty;

        }
    } 
    public async Task<EntityAddressDto[]> GetEntityAddressesNSpecialities(long entityId)
    {
        // Addresses are loaded together with their specialty links and each link's Specialty, so
        // the names can be read without further queries.
        var entityAddresses = UnitOfWork.EntityAddress.GetQueryable(x => x.UserEntityId == entityId)
            .Include(x => x.EntityAddressSpecialties).ThenInclude(x => x.EntitySpecialty).ThenInclude(y => y.Specialty).ToList();
        var entityAddressesMap = Mapper.Map<EntityAddressDto[]>(entityAddresses);

        // Each DTO's Specialties is set again from the loaded rows by matching EntityAddressId to
        // the DTO's Id. For example, address 5 with two specialty links gets both specialty names.
        foreach (var item in entityAddressesMap)
        {
            item.Specialties = entityAddresses.SelectMany(x => x.EntityAddressSpecialties)
                .Where(x => x.EntityAddressId == item.Id)
                .Select(s => s.EntitySpecialty.Specialty.Name)
                .ToArray();
        }

        return entityAddressesMap;
    
    }
    #endregion
}
