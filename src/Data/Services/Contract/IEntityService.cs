/*
 * Declares the entity contract: KPIs, dropdown lists, add and update with a separate addresses
 * string, map and table listings, lookups by string entity id, numeric id or owner id, and status
 * changes. Several lookups come in pairs that differ only by an extra user or admin id. Delete and
 * ChangeStatus report the entity's EntityTypes value instead of a success flag.
 */
using Models;
using Models.Dto;
using Models.Dto.User;
using Models.VM;
using Data.Utility.Constants;

namespace Data.Services.Contract;

public interface IEntityService
{
    EntityKPIsDto GetKPIs(int entityType, string adminId, DateTime? fromDate = null, DateTime? toDate = null);
    Task<EntityMapKPIsVM> GetMapKPIs(string adminId, DateTime? from = null, DateTime? to = null);
    List<UserNameOnly> GetAllForDDL(string userId, bool isEntity);
    List<UserNameOnly> GetSPDDLForEntity(string adminId, string userId);
    Task<long> Add(EntityVM vm, string entityAddresses, string userId, string entityId, string createdById);
    /// <summary>
    /// Returns a named pair so callers read whether the entity already existed together with its
    /// long user-entity id.
    /// </summary>
    Task<(bool alreadyExisted, long userEntityId)> Update(EntityVM vm, string entityAddresses, string userId, string entityId);
    Task<MapSearchPage> MapListing(string userId, bool isEntity, string entityId, MapSearchPage search);
    Task<UserEntityFullDetailsDto> GetAllDetailsByEntityId(string entityId, string userId);
    long? GetUserEntityId(string entityId, string userId);
    bool IsExistEntity(string entityId, string userId);
    int Count(string userId);

    Task<string> GetColorCodeForEntity(string entityId);
    /// <summary>
    /// Same name as the overload above but without the user id.
    /// </summary>
    long? GetUserEntityId(string entityId);
    string GetUserEntityIdById(int entityId);
    string GetUserEntityEmailById(int entityId);
    Task<UserEntityBasicDetails> GetEntityBasicDetailsById(string entityId);
    Task<UserEntityBasicDetails[]> GetEntitiesByIds(string[] entitiesIds);
    Task<List<string>> GetEntitiesIdsByOwnerIds(string ownerId);
    Task<UserEntityBasicDetails[]> GetEntitiesByOwnerIds(string ownerId);
    /// <summary>
    /// The returned EntityTypes value is 1 for both Individual and ServiceProvider, so it cannot
    /// tell those two apart.
    /// </summary>
    Task<EntityTypes> Delete(string entityId, string userId);
    Task<SearchPage> TableListing(string userId, string timezone, bool isEntity, string entityId, SearchPage search, int entityType, UserStatus? userStatus = null);
    Task<EntityTypes> ChangeStatus(string entityId, string userId, int status);
    Task<UserEntityBasicDetails> GetEntityBasicDetailsById(string entityId, string adminId);
    Task<bool> UpdateProfile(ProfileVM vm, string entityId);
    Task<EntityAddressDto[]> GetAllUserAddresses(long userEntityId);
    Task<string> GetLinkedEntityNameForSP(string userId);
    Task<EntityAddressDto[]> GetEntityAddressesNSpecialities(long entityId);
}
