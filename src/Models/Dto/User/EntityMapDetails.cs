/*
 * Shapes entities and service providers for the map. EntityMapDetails carries contact data,
 * addresses, a category with its specialties and a rating, and Entity_SPMapDetails adds the linked
 * providers using that same shape. The smaller types describe an entity-specialty link, an entity
 * location with its creator, and a minimal user.
 */
namespace Models.Dto.User;

/// <summary>An entity or service provider as a map marker.</summary>
public class EntityMapDetails
{
    /// <summary>
    /// Id is a string user id, while UserEntityId is the numeric id of the user-entity pairing.
    /// </summary>
    public string? Id { get; set; }
    public long UserEntityId { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? CountryCode { get; set; }
    public string? Phone { get; set; }
    public string? ProfileImage { get; set; }
    public EntityAddressDto[]? EntityAddresses { get; set; }
    public EntityCategoryDto? Categories { get; set; }
    /// <summary>
    /// Rating is a double, and TotalRating is an integer count kept beside it.
    /// </summary>
    public double Rating { get; set; }
    public int TotalRating { get; set; }
}

/// <summary>An entity on the map with the service providers linked to it.</summary>
public class Entity_SPMapDetails : EntityMapDetails
{
    /// <summary>
    /// Starts empty, so an entity with no providers serializes an empty list, not null.
    /// </summary>
    public List<EntityMapDetails> ServicesProviders { get; set; } = [];
}

public class EntityCategoryDto
{
    public string? Name { get; set; }
    public string[]? EntitySpecialty { get; set; }
}

public class EntitySpecialtyDto
{
    public long Id { get; set; }
    /// <summary>
    /// UserEntityId is nullable here, unlike SpecialtyId.
    /// </summary>
    public long? UserEntityId { get; set; }
    public int SpecialtyId { get; set; }
    public bool IsLinkedToAddress { get; set; }
}

public class UserEntityLocationDto
{
    public int City { get; set; }
    public int County { get; set; }
    public int State { get; set; }
    public string? Location { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// CreatedBy gives optional minimal user data for whoever created the location.
    /// </summary>
    public UserMinimalDetails? CreatedBy { get; set; }
}

public class UserMinimalDetails
{
    public string? Id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
}
