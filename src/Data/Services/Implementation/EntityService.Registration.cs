/*
 * Completes a user's registration against an entity: it updates the matching UserEntity row, then
 * either reconciles the entity's stored addresses with a JSON address array (Entity type) or
 * rebuilds the service provider's links to entity addresses (ServiceProvider type). All writes go
 * through UnitOfWork repositories. SaveChangesAsync is called several times along the way so that
 * generated Ids exist before the join rows that reference them are built. Because of this, work is
 * committed in stages, and a failure part-way leaves the earlier saves in place. The final save
 * commits whatever is still pending, and its result is returned together with the UserEntity Id.
 */
using AutoMapper;
using CsvHelper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility;
using Database;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MimeKit;
using Models;
using Models.DB.CategoriesSpecialty;
using Models.DB.Users;
using MailKit.Net.Smtp;
using MailKit.Security;
using Models.VM;
using Newtonsoft.Json;
using System.Data.Common;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Transactions;
using Microsoft.Extensions.Localization;
using System.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Hosting;
using static Google.Apis.Requests.BatchRequest;
using System.Security.Claims;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.IdentityModel.Tokens;
using Data.Utility.Constants;
using Google.Apis.Storage.v1;
using Google.Apis.Upload;
using Google.Apis.Auth.OAuth2;
using System.IdentityModel.Tokens.Jwt;
using IO = System.IO;

namespace Data.Services.Implementation
{
    public partial class EntityService : BaseService, IEntityService
    {
        /// <summary>
        /// Returns (false, 0) with nothing changed when the user has no UserEntity row for this
        /// entity. Otherwise it returns the result of the last SaveChangesAsync and the UserEntity
        /// Id. The entityAddresses string is read only when vm.EntityType is Entity.
        /// </summary>
        public async Task<(bool Success, long EntityId)> CompleteEntityRegistration(string userId, string entityId, EntityVM vm, string entityAddresses)
        {
            UserEntity? userEntity = await UnitOfWork.UserEntity.Get(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId));
            if (userEntity == null) return (false, 0);
            userEntity.CategoryId = vm.CategoryId;
            userEntity.Phone = vm.Phone;
            userEntity.CountryCode = vm.CountryCode;
            // The link to another entity is kept only for service providers; for any other type
            // EntityLinkId is set to null, so a previously stored link is cleared.
            userEntity.EntityLinkId = vm.EntityType == (int)EntityTypes.ServiceProvider ? vm.LinkEntityId : null;
            // This only marks the row as modified; it is written by the first SaveChangesAsync
            // reached below, which may be inside the address loop or the final save.
            UnitOfWork.UserEntity.Update(userEntity);
            #region Entity Address
            if (vm.EntityType == (int)EntityTypes.Entity)
            {
                // The stored addresses are loaded before any change is made. The removal step
                // therefore compares against the rows that existed on entry, and addresses
                // inserted in this call are never candidates for removal.
                List<EntityAddress>? entityStoredAddress = await UnitOfWork.EntityAddress.GetAll(x => x.UserEntityId == userEntity.Id);
                // The literal strings "null" and "undefined" are treated like an empty value, so
                // the whole address section is skipped and the stored addresses stay untouched. By
                // contrast, a JSON value that deserializes to null or to an empty array, such as
                // "[]", reaches the else branch and removes every stored address.
                if (!string.IsNullOrEmpty(entityAddresses) && !entityAddresses.Equals("null") && !entityAddresses.Equals("undefined"))
                {
                    try
                    {
                        // Malformed JSON throws here, before any address change is queued, and the
                        // catch below rethrows it.
                        UserAddressVM[]? addressItems = JsonConvert.DeserializeObject<UserAddressVM[]>(entityAddresses);
                        if (addressItems != null && addressItems.Any())
                        {
                            List<EntityAddressSpecialty> updatedAddressSpecialty = new List<EntityAddressSpecialty>();
                            // Holds the Ids that the caller kept; Id 0 means a new address. A null
                            // Id passes the != 0 test and stays in the list. Items skipped below
                            // for an empty AddressLine1 still contribute their Ids, so a stored
                            // address named by such an item is neither updated nor removed.
                            List<long?> updatedAddressIds = addressItems
                                 .Select(x => x.Id)
                                 .Where(x => x != 0).ToList();
                            // Compare which is to add and update
                            foreach (UserAddressVM item in addressItems)
                            {
                                // Items without an AddressLine1 are ignored entirely; no insert or
                                // update happens for them.
                                if (!string.IsNullOrEmpty(item.AddressLine1))
                                {
                                    // An Id of 0 or null matches no stored row, so the item takes
                                    // the insert branch.
                                    var existingAddress = entityStoredAddress?.FirstOrDefault(x => item.Id != 0 && x.Id == item.Id);
                                    if (existingAddress != null)
                                    {
                                        //Update Address
                                        existingAddress.AddressLine1 = item.AddressLine1.Equals("null") || item.AddressLine1.Equals("undefined") ? string.Empty : item.AddressLine1;
                                        // An empty, "null" or "undefined" AddressLine2 is stored
                                        // as null. On the line above, "null" or "undefined" in
                                        // AddressLine1 becomes an empty string.
                                        existingAddress.AddressLine2 = string.IsNullOrEmpty(item.AddressLine2) || item.AddressLine2.Equals("null") || item.AddressLine2.Equals("undefined") ? null! : item.AddressLine2;
                                        existingAddress.City = item.City;
                                        existingAddress.State = item.State;
                                        existingAddress.County = item.County;
                                        // The coordinates are replaced only when both values
                                        // parse. For example, Latitude "40.5" with an empty
                                        // Longitude leaves both stored values as they were.
                                        // Parsing uses the current culture.
                                        if (decimal.TryParse(item.Latitude, out decimal lat) && decimal.TryParse(item.Longitude, out decimal lng))
                                        {
                                            existingAddress.Latitude = lat;
                                            existingAddress.Longitude = lng;
                                        }
                                        UnitOfWork.EntityAddress.Update(existingAddress);
                                        //Update Specialty
                                        int[] inputSpecialties = item.SpecialtyIds;
                                        // Include loads each join row's EntitySpecialty, so the
                                        // specialties can be deleted right after without another
                                        // query. The address's specialties are replaced as a whole
                                        // rather than compared one by one.
                                        EntityAddressSpecialty[] addressSpecialty = UnitOfWork.EntityAddressSpecialty.GetQueryable(x => x.EntityAddressId == existingAddress.Id)
                                                                                            .Include(x => x.EntitySpecialty).ToArray();
                                        UnitOfWork.EntityAddressSpecialty.DeleteRange(addressSpecialty);
                                        EntitySpecialty[] entitySpecialty = addressSpecialty.Select(x => x.EntitySpecialty).ToArray();
                                        UnitOfWork.EntitySpecialty.DeleteRange(entitySpecialty);
                                        
                                        // A new EntitySpecialty is built for every requested id,
                                        // flagged as linked to an address.
                                        List<EntitySpecialty> entitySpecialties = new List<EntitySpecialty>();
                                        foreach (int newSpecialty in inputSpecialties)
                                        {
                                            entitySpecialties.Add(new EntitySpecialty
                                            {
                                                UserEntityId = userEntity.Id,
                                                SpecialtyId = newSpecialty,
                                                IsLinkedToAddress = true
                                            });
                                        }
                                        UnitOfWork.EntitySpecialty.AddRange(entitySpecialties.ToArray());
                                        // This save generates the new EntitySpecialty Ids that the
                                        // join rows below need. It also commits the pending
                                        // deletes, the address update and the UserEntity update.
                                        await UnitOfWork.SaveChangesAsync();
                                        foreach (var specialty in entitySpecialties)
                                        {
                                            EntityAddressSpecialty entityAddressSpecialty = new EntityAddressSpecialty
                                            {
                                                EntityAddressId = existingAddress.Id,
                                                EntitySpecialtyId = specialty.Id
                                            };
                                            // The join rows are collected across all items and
                                            // inserted once after the loop.
                                            updatedAddressSpecialty.Add(entityAddressSpecialty);
                                        }
                                        
                                    }
                                    else
                                    {
                                        // The new address takes AddressLine1 and AddressLine2 as
                                        // given, without the "null"/"undefined" mapping used on
                                        // update. Latitude and longitude are parsed independently,
                                        // and each is null when it does not parse.
                                        EntityAddress entityAddress = new EntityAddress
                                        {
                                            Index = item.Index,
                                            AddressLine1 = item.AddressLine1,
                                            AddressLine2 = item.AddressLine2,
                                            Latitude = decimal.TryParse(item.Latitude, out decimal lat) ? lat : null,
                                            Longitude = decimal.TryParse(item.Longitude, out decimal lng) ? lng : null,
                                            UserEntityId = userEntity.Id,
                                            City = item.City,
                                            State = item.State,
                                            County = item.County
                                        };
                                        //Insert (Entity Address)
                                        UnitOfWork.EntityAddress.Add(entityAddress);
                                        // Insert (Specialty)
                                        List<EntitySpecialty> entitySpecialties = new List<EntitySpecialty>();
                                        foreach (int newSpecialty in item.SpecialtyIds)
                                        {
                                            entitySpecialties.Add(new EntitySpecialty
                                            {
                                                UserEntityId = userEntity.Id,
                                                SpecialtyId = newSpecialty,
                                                IsLinkedToAddress = true
                                            });
                                        }
                                        UnitOfWork.EntitySpecialty.AddRange(entitySpecialties.ToArray());
                                        // This save assigns Ids to both the new address and its
                                        // specialties, so the join rows below can reference them.
                                        await UnitOfWork.SaveChangesAsync();
                                        foreach (var specialty in entitySpecialties)
                                        {
                                            EntityAddressSpecialty entityAddressSpecialty = new EntityAddressSpecialty
                                            {
                                                EntityAddressId = entityAddress.Id,
                                                EntitySpecialtyId = specialty.Id
                                            };
                                            updatedAddressSpecialty.Add(entityAddressSpecialty);
                                        }
                                    }
                                }
                            }
                            // The join rows from both the update and insert paths are added here
                            // and written by the save on the next line.
                            if (updatedAddressSpecialty.Any())
                                UnitOfWork.EntityAddressSpecialty.AddRange(updatedAddressSpecialty.ToArray());
                            await UnitOfWork.SaveChangesAsync();
                            // Compare which is to remove
                            if (entityStoredAddress != null && entityStoredAddress.Any())
                            {
                                // Stored addresses whose Id is missing from the input are removed
                                // with their dependents. For example, with stored Ids 5 and 7 and
                                // input Ids 5 and 0, only address 7 is removed; the address
                                // inserted for Id 0 is not in entityStoredAddress.
                                foreach (EntityAddress address in entityStoredAddress.Where(x => !updatedAddressIds.Contains(x.Id)).ToList())
                                {
                                    // Remove Entity Address Specialty
                                    EntityAddressSpecialty[] specialties = UnitOfWork.EntityAddressSpecialty.GetQueryable(x => x.EntityAddressId == address.Id)
                                         .ToArray();
                                    if (specialties.Any())
                                    {
                                        // The address's join rows are removed, and the
                                        // EntitySpecialty rows they point to are loaded by Id and
                                        // removed with them.
                                        UnitOfWork.EntityAddressSpecialty.DeleteRange(specialties);
                                        long[] entitySpecialtyIds = specialties.Select(x => x.EntitySpecialtyId)
                                                                            .ToArray();
                                        EntitySpecialty[] entitySpecialty = UnitOfWork.EntitySpecialty.GetQueryable(x => entitySpecialtyIds.Contains(x.Id))
                                                                                    .ToArray();
                                        if (entitySpecialty.Any())
                                            UnitOfWork.EntitySpecialty.DeleteRange(entitySpecialty);
                                    }
                                    // linkedAddress stays a query, so each ToArray, ToList or
                                    // foreach below runs it again. The DeleteRange calls only mark
                                    // rows until the save after the loop, so the later runs still
                                    // return these links.
                                    var linkedAddress = UnitOfWork.SPLinkedEntityAddress.GetQueryable(x => x.EntityAddressId == address.Id);
                                    if (linkedAddress.ToArray().Any())
                                    {
                                        UnitOfWork.SPLinkedEntityAddress.DeleteRange(linkedAddress.ToArray());
                                    }
                                    if (linkedAddress.ToList().Any())
                                    {
                                        {
                                            foreach (var item in linkedAddress)
                                            {
                                                // For each service-provider link to this address,
                                                // its specialty join rows are removed together with
                                                // the EntitySpecialty rows reached through
                                                // ServiceProviderSpecialty.
                                                var serviceProviderSpecialties = UnitOfWork.SPLinkedEntityAddressSpecialty.GetQueryable(x => x.SPLinkedEntityAddressId == item.Id).AsQueryable();
                                                var entitySpecialty = serviceProviderSpecialties.Include(x => x.ServiceProviderSpecialty).Select(x => x.ServiceProviderSpecialty).ToList();

                                                if (entitySpecialty.Any())
                                                    UnitOfWork.EntitySpecialty.DeleteRange(entitySpecialty.ToList().ToArray());

                                                if (serviceProviderSpecialties.ToArray().Any())
                                                    UnitOfWork.SPLinkedEntityAddressSpecialty.DeleteRange(serviceProviderSpecialties.ToArray());
                                            }
                                        }
                                    }
                                    // InOutBound rows that refer to the address are removed along
                                    // with the address itself; all these deletions are committed
                                    // by the save after the try block's branches.
                                    var inOutBounds = UnitOfWork.InOutBound.GetQueryable(x => x.ReferToAddressId == address.Id).ToList();
                                    UnitOfWork.InOutBound.DeleteRange(inOutBounds.ToArray());
                                    UnitOfWork.EntityAddress.Delete(address);
                                }
                            }
                        }
                        else
                        {
                            // Remove Specialty
                            if (entityStoredAddress != null && entityStoredAddress.Any())
                            {
                                // Reached when the JSON array is null or empty: every stored
                                // address is removed, with the same dependents as in the removal
                                // step above.
                                foreach (EntityAddress address in entityStoredAddress.ToList())
                                {
                                    // Remove Entity Address Specialty
                                    EntityAddressSpecialty[] specialties = UnitOfWork.EntityAddressSpecialty.GetQueryable(x => x.EntityAddressId == address.Id)
                                        .ToArray();
                                    // The EntitySpecialty rows are found through the join rows'
                                    // EntitySpecialtyId before the join rows themselves are marked
                                    // for deletion.
                                    if (specialties.Any())
                                    {
                                        long[] entitySpecialtyIds = specialties.Select(x => x.EntitySpecialtyId)
                                                                            .ToArray();
                                        EntitySpecialty[] entitySpecialty = UnitOfWork.EntitySpecialty.GetQueryable(x => entitySpecialtyIds.Contains(x.Id))
                                                                                    .ToArray();
                                        if (entitySpecialty.Any())
                                            UnitOfWork.EntitySpecialty.DeleteRange(entitySpecialty);
                                        UnitOfWork.EntityAddressSpecialty.DeleteRange(specialties);
                                    }
                                    //Remove Linked Address
                                    SPLinkedEntityAddress[] linkedAddress = UnitOfWork.SPLinkedEntityAddress.GetQueryable(x => x.EntityAddressId == address.Id)
                                        .ToArray();
                                    if (linkedAddress.Any())
                                        UnitOfWork.SPLinkedEntityAddress.DeleteRange(linkedAddress);
                                    foreach (var item in linkedAddress)
                                    {
                                        // Include brings in the ServiceProviderSpecialty rows, so
                                        // they can be deleted next to their join rows.
                                        var serviceProviderSpecialties = UnitOfWork.SPLinkedEntityAddressSpecialty.GetQueryable(x => x.SPLinkedEntityAddressId == item.Id).Include(x => x.ServiceProviderSpecialty).ToArray();
                                        UnitOfWork.EntitySpecialty.DeleteRange(serviceProviderSpecialties.Select(x => x.ServiceProviderSpecialty).ToArray());
                                        UnitOfWork.SPLinkedEntityAddressSpecialty.DeleteRange(serviceProviderSpecialties);
                                    }
                                    // InOutBound rows that point at the address are removed before
                                    // the address.
                                    UnitOfWork.InOutBound.DeleteRange(UnitOfWork.InOutBound.GetQueryable(x => x.ReferToAddressId == address.Id).ToArray());
                                    //Remove Address
                                    UnitOfWork.EntityAddress.Delete(address);
                                }
                            }
                        }
                        // This commits the reconciliation. In the empty-array branch it is the
                        // only save, so it also writes the UserEntity update.
                        await UnitOfWork.SaveChangesAsync();
                    }
                    catch (Exception)
                    {
                        // The exception is rethrown unchanged; changes still pending in the unit
                        // of work are not saved by this method.
                        throw;
                    }
                }
            }
            #endregion
            // Declared outside the service-provider block so that the shared insert before the
            // final save can run for every type; it stays empty for the Entity type.
            List<SPLinkedEntityAddressSpecialty> spProviderSpecialties = new List<SPLinkedEntityAddressSpecialty>();
            #region Service Provider
            if (vm.EntityType == (int)EntityTypes.ServiceProvider)
            {
                // Links for a service provider are rebuilt from scratch. When the query returns a
                // list, even an empty one, the old specialties, their link join rows and the links
                // themselves are all marked for deletion.
                List<SPLinkedEntityAddress>? existingLinkedAddresses = await UnitOfWork.SPLinkedEntityAddress.GetAll(x => x.ServiceProviderId == userEntity.Id);
                List<SPLinkedEntityAddressSpecialty> existingLinkedSpecialties = new List<SPLinkedEntityAddressSpecialty>();
                List<EntitySpecialty> entitySpecialties = new List<EntitySpecialty>();
                if (existingLinkedAddresses != null)
                {
                    // Every EntitySpecialty of this UserEntity is loaded, whatever its
                    // IsLinkedToAddress value, and all of them are deleted below.
                    List<EntitySpecialty>? userSpecialties = await UnitOfWork.EntitySpecialty.GetAll(x => x.UserEntityId == userEntity.Id);
                    entitySpecialties.AddRange(userSpecialties!.ToArray());
                    long[] userSpecialtyIds = userSpecialties.Select(x => x.Id).ToArray();
                    // Link join rows are found through the ServiceProviderSpecialtyId of the
                    // specialties being deleted, so the join rows are removed along with what they
                    // reference.
                    var linkedSpecialties = (await UnitOfWork.SPLinkedEntityAddressSpecialty.GetAll(x => userSpecialtyIds.Contains(x.ServiceProviderSpecialtyId)));
                    existingLinkedSpecialties.AddRange(linkedSpecialties!.ToArray());
                    UnitOfWork.EntitySpecialty.DeleteRange(entitySpecialties.ToArray());
                    UnitOfWork.SPLinkedEntityAddressSpecialty.DeleteRange(existingLinkedSpecialties.ToArray());
                    UnitOfWork.SPLinkedEntityAddress.DeleteRange(existingLinkedAddresses.ToArray());
                }
                // Each element is a JSON string holding one SPEntityAddressSpecialtyVM. Elements
                // that deserialize to null are skipped, and malformed JSON throws out of the
                // method.
                if (vm.LinkEntityAddressSpecialty.Any())
                {
                    List<SPEntityAddressSpecialtyVM> items = new List<SPEntityAddressSpecialtyVM>();
                    foreach (string item in vm.LinkEntityAddressSpecialty)
                    {
                        SPEntityAddressSpecialtyVM? val = JsonConvert.DeserializeObject<SPEntityAddressSpecialtyVM>(item);
                        if (val != null)
                            items.Add(val);
                    }
                    List<SPLinkedEntityAddress> linkedEntityAddresses = new List<SPLinkedEntityAddress>();
                    foreach (var addressNSpecialties in items)
                    {
                        // One link is created per parsed item, pointing at the item's
                        // LinkEntityAddressId.
                        linkedEntityAddresses.Add(new SPLinkedEntityAddress
                        {
                            ServiceProviderId = userEntity!.Id,
                            EntityAddressId = addressNSpecialties.LinkEntityAddressId
                        });
                    }
                    UnitOfWork.SPLinkedEntityAddress.AddRange(linkedEntityAddresses.ToArray());
                    // This save commits the deletions above and assigns Ids to the new links,
                    // which the specialty join rows below need.
                    await UnitOfWork.SaveChangesAsync();
                    foreach (var addressNSpecialties in items)
                    {
                        // Matching is by address Id, so duplicate address Ids in the input
                        // multiply the rows. For example, two items for address 9 create two
                        // links, and each item's specialties are attached to both of them.
                        var targetedAddress = linkedEntityAddresses.Where(x => x.EntityAddressId == addressNSpecialties.LinkEntityAddressId).ToList();
                        foreach (var address in targetedAddress)
                        {
                            if (address == null) continue;
                            List<EntitySpecialty> newEntitySpecialty = new List<EntitySpecialty>();
                            // Each requested specialty id becomes a new EntitySpecialty for the
                            // service provider, flagged as linked to an address.
                            foreach (int otherSpecialty in addressNSpecialties.SpecialtyId)
                            {
                                newEntitySpecialty.Add(new EntitySpecialty
                                {
                                    UserEntityId = userEntity!.Id,
                                    SpecialtyId = otherSpecialty,
                                    IsLinkedToAddress = true
                                });
                            }
                            UnitOfWork.EntitySpecialty.AddRange(newEntitySpecialty.ToArray());
                            // Saved per link so that each new EntitySpecialty has an Id before its
                            // join row is built.
                            await UnitOfWork.SaveChangesAsync();
                            foreach (var item in newEntitySpecialty)
                            {
                                // The join rows are held until the end and inserted in one
                                // AddRange before the final save.
                                spProviderSpecialties.Add(new SPLinkedEntityAddressSpecialty
                                {
                                    ServiceProviderSpecialtyId = item.Id,
                                    SPLinkedEntityAddressId = address.Id
                                });
                            }
                        }
                    }
                }
            }
            #endregion
            // The join rows are added only when some exist; the final save commits them and
            // anything still pending, and its result becomes the returned Success value.
            if (spProviderSpecialties.Any())
                UnitOfWork.SPLinkedEntityAddressSpecialty.AddRange(spProviderSpecialties.ToArray());
            return (await UnitOfWork.SaveChangesAsync(), userEntity!.Id);
        }
    }
}
