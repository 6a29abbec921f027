/*
 * Stores one address of a user entity, with its position in the entity's list, location ids,
 * optional coordinates and the specialties offered there.
 */
namespace Models.DB.Users;

public class EntityAddress
{
    public long Id { get; set; }
    public int Index { get; set; }
    public long UserEntityId { get; set; }
    public UserEntity? UserEntity { get; set; }
    public string AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    /// <summary>
    /// City, State and County are numeric ids, not names; Latitude and Longitude may be null.
    /// </summary>
    public int City { get; set; }
    public int State { get; set; }
    public int County { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
    public int AddressType { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
    public List<EntityAddressSpecialty> EntityAddressSpecialties { get; set; } = [];
}
