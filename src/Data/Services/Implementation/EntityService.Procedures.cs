using Data.Utility.Constants;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models.DB.Users;
using Models.Dto.User;
using System.Net;

namespace Data.Services.Implementation;

/// <summary>
/// The SQLite queries behind the map and table listings (<c>GetMyCustomersWithDistance</c>,
/// <c>GetEntityNServiceProviderWithDistance</c>), the recursive entity query, the drop-down look-ups and the table row.
/// </summary>
public partial class EntityService
{
    /// <summary>Each user entity's nearest address (its own addresses, or the entity addresses a provider is linked to)
    /// in miles from the point (<paramref name="latitude"/>, <paramref name="longitude"/>), as the CTE <c>Distances</c>.</summary>
    private static string DistancesFrom(string latitude, string longitude) => $@"
        Addresses AS (
            SELECT ea.UserEntityId AS UserEntityId, ea.Latitude AS Latitude, ea.Longitude AS Longitude
            FROM EntityAddresses ea
            UNION ALL
            SELECT sp.ServiceProviderId, ea.Latitude, ea.Longitude
            FROM SPLinkedEntityAddresses sp
            INNER JOIN EntityAddresses ea ON ea.Id = sp.EntityAddressId
        ),
        Distances AS (
            SELECT a.UserEntityId,
                   MIN(3959 * acos(min(1, max(-1,
                       cos(radians({latitude})) * cos(radians(a.Latitude)) * cos(radians(a.Longitude) - radians({longitude}))
                       + sin(radians({latitude})) * sin(radians(a.Latitude)))))) AS Distance
            FROM Addresses a
            WHERE a.Latitude IS NOT NULL AND a.Longitude IS NOT NULL
            GROUP BY a.UserEntityId
        )";

    /// <summary>The page rows: the <c>UserEntities</c> columns, nearest first, with the row count before paging as <c>Total</c>.</summary>
    private static string NearestPage(string pageSize, string page) => $@"
        SELECT Id, UserId, EntityId, EntityType, CategoryId, Phone, CountryCode, CreatedById, EntityLinkId, Created_at,
               COUNT(*) OVER () AS Total
        FROM Matches
        ORDER BY Distance IS NULL, Distance, Id
        LIMIT {pageSize} OFFSET (max({page}, 1) - 1) * {pageSize}";

    /// <summary>
    /// Parameters: @p0 owner id, @p1 the calling entity's id (left out), @p2 latitude, @p3 longitude, @p4 search text,
    /// @p5 status, @p6 specialty ids (comma-separated), @p7 sharing scope, @p8 default radius in miles, @p9 page size,
    /// @p10 page, @p11 distance filter in miles (0 or null: the default radius), @p12 entity type (0 or null: all).
    /// </summary>
    private static readonly string GetMyCustomersWithDistance = "WITH" + DistancesFrom("@p2", "@p3") + @",
        Matches AS (
            SELECT ue.*, d.Distance AS Distance
            FROM UserEntities ue
            INNER JOIN AspNetUsers e ON e.Id = ue.EntityId
            LEFT JOIN Distances d ON d.UserEntityId = ue.Id
            WHERE ue.UserId = @p0
              AND (@p1 IS NULL OR ue.EntityId <> @p1)
              AND e.Status = @p5
              AND (@p4 IS NULL OR @p4 = '' OR e.FirstName LIKE '%' || @p4 || '%' OR e.LastName LIKE '%' || @p4 || '%')
              AND (@p6 IS NULL OR @p6 = '' OR EXISTS (
                    SELECT 1 FROM EntitySpecialties es
                    WHERE es.UserEntityId = ue.Id AND ',' || replace(@p6, ' ', '') || ',' LIKE '%,' || es.SpecialtyId || ',%'))
              AND (@p12 IS NULL OR @p12 = 0 OR ue.EntityType = @p12)
              AND (@p2 IS NULL OR @p3 IS NULL OR d.Distance <= coalesce(nullif(@p11, 0), @p8))
        )" + NearestPage("@p9", "@p10");

    /// <summary>
    /// Parameters: @p0 owner id, @p1 latitude, @p2 longitude, @p3 search text (name or e-mail), @p4 status,
    /// @p5 entity type, @p6 page size, @p7 page.
    /// </summary>
    private static readonly string GetEntityNServiceProviderWithDistance = "WITH" + DistancesFrom("@p1", "@p2") + @",
        Matches AS (
            SELECT ue.*, d.Distance AS Distance
            FROM UserEntities ue
            INNER JOIN AspNetUsers e ON e.Id = ue.EntityId
            LEFT JOIN Distances d ON d.UserEntityId = ue.Id
            WHERE ue.UserId = @p0
              AND e.Status = @p4
              AND ue.EntityType = @p5
              AND (@p3 IS NULL OR @p3 = '' OR e.FirstName LIKE '%' || @p3 || '%' OR e.LastName LIKE '%' || @p3 || '%'
                   OR e.Email LIKE '%' || @p3 || '%')
        )" + NearestPage("@p6", "@p7");

    /// <summary>The admin's entities and, through active ones, the entities they own in turn (as in <c>GetMapKPIs</c>).</summary>
    private IQueryable<UserEntity> GetRecursiveEntities(string adminId)
    {
        // Unlike the map query, the first level is not filtered by status: every entity the admin
        // owns directly is included. Only the deeper levels need an active account. UNION drops
        // duplicate rows, so an ownership cycle ends.
        const string recursiveQuery = @"
            WITH RecursiveEntities AS (
                SELECT ue.* FROM UserEntities ue WHERE ue.UserId = @p0
                UNION
                SELECT ue.* FROM UserEntities ue
                INNER JOIN RecursiveEntities re ON ue.UserId = re.EntityId
                INNER JOIN AspNetUsers e ON ue.EntityId = e.Id
                WHERE e.Status = @p1
            )
            SELECT * FROM RecursiveEntities";
        // The positional arguments become @p0 and @p1. The SQL runs only when the result is
        // enumerated, so callers can add further filters first.
        return _context.UserEntities.FromSqlRaw(recursiveQuery, adminId, (int)UserStatus.Active);
    }

    /// <summary>The names of the admin's entities (<paramref name="isEntity"/>) or service providers, for a drop-down.</summary>
    public List<UserNameOnly> GetAllForDDL(string userId, bool isEntity)
    {
        // A false isEntity lists service providers.
        var entityType = isEntity ? (int)EntityTypes.Entity : (int)EntityTypes.ServiceProvider;
        // Only deleted accounts are left out; every other status stays. Trim drops the trailing
        // space when there is no last name, so "Ann " becomes "Ann".
        return UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(userId) && x.EntityType == entityType
                                                        && x.Entity != null && x.Entity.Status != (int)UserStatus.Deleted)
            .OrderBy(x => x.Entity.FirstName)
            .Select(x => new UserNameOnly { Id = x.EntityId, Name = (x.Entity.FirstName + " " + (x.Entity.LastName ?? "")).Trim() })
            .ToList();
    }

    /// <summary>The names of the admin's service providers linked to the entity <paramref name="userId"/>, for a drop-down.</summary>
    public List<UserNameOnly> GetSPDDLForEntity(string adminId, string userId)
    {
        // Only providers whose EntityLinkId is this entity appear, and deleted accounts are
        // skipped.
        return UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(adminId) && x.EntityType == (int)EntityTypes.ServiceProvider
                                                        && x.EntityLinkId == userId
                                                        && x.Entity != null && x.Entity.Status != (int)UserStatus.Deleted)
            .OrderBy(x => x.Entity.FirstName)
            .Select(x => new UserNameOnly { Id = x.EntityId, Name = (x.Entity.FirstName + " " + (x.Entity.LastName ?? "")).Trim() })
            .ToList();
    }

    /// <summary>A row of <c>TableListing</c>: the entity's basic details with its addresses (a provider's are the entity
    /// addresses it is linked to), its linked entity's name and its creation time in the caller's timezone.</summary>
    private object GetEntityNServiceProviderForListing(UserEntity item, string adminId, string timezone)
    {
        var row = Mapper.Map<UserEntityBasicDetails>(item);
        // Only the row's copy is converted; the entity keeps its stored time.
        row.Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, timezone);
        if (item.EntityType == (int)EntityTypes.ServiceProvider)
        {
            // A provider's mapped addresses are replaced by the entity addresses it is linked to.
            var linkedAddresses = UnitOfWork.SPLinkedEntityAddress.GetQueryable(x => x.ServiceProviderId == item.Id)
                .Include(x => x.EntityAddress).Select(x => x.EntityAddress).ToArray();
            row.EntityAddresses = Mapper.Map<EntityAddressDto[]>(linkedAddresses);
            // Null when no linked entity is loaded.
            row.ServiceProviderEntity = item.EntityLink == null ? null : $"{item.EntityLink.FirstName} {item.EntityLink.LastName}".Trim();
        }
        // The address with the lowest Index fills the flat fields. With no addresses, those fields
        // keep their mapped values.
        var address = row.EntityAddresses?.OrderBy(x => x.Index).FirstOrDefault();
        if (address != null)
        {
            row.AddressLine1 = address.AddressLine1;
            row.AddressLine2 = address.AddressLine2;
            row.Latitude = address.Latitude;
            row.Longitude = address.Longitude;
            row.City = address.City;
            row.State = address.State;
            row.County = address.County;
        }
        if (string.IsNullOrEmpty(row.ProfileImage))
        {
            // Builds a placeholder avatar name from the URL-encoded names joined by "+", for
            // example "Ann+Lee". Without a first name it uses the part of the e-mail before "@".
            var name = row.FirstName != null ? $"{WebUtility.UrlEncode(row.FirstName)}{(row.LastName != null ? "+" + WebUtility.UrlEncode(row.LastName) : "")}"
                                             : row.Email?.Split("@")[0];
            row.ProfileImage = $"https://ui-avatars.com/api/?name={name}&size=330";
        }
        return row;
    }
}
