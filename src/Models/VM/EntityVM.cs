namespace Models.VM;

public class EntityVM
{
    public long Id { get; set; }
    public int CategoryId { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }
    public int EntityType { get; set; }
    public string? LinkEntityId { get; set; }
    /// <summary>JSON strings of <see cref="SPEntityAddressSpecialtyVM"/>: the entity addresses a provider is linked to.</summary>
    public List<string>? LinkEntityAddressSpecialty { get; set; }
}

/// <summary>An address as the client sends it (JSON), with the specialties offered there.</summary>
public class UserAddressVM
{
    public long? Id { get; set; }
    public int Index { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public int City { get; set; }
    public int State { get; set; }
    public int County { get; set; }
    public string? Latitude { get; set; }
    public string? Longitude { get; set; }
    public int[] SpecialtyIds { get; set; } = [];
}

/// <summary>An entity address a provider is linked to, with the provider's specialties there.</summary>
public class SPEntityAddressSpecialtyVM
{
    public long LinkEntityAddressId { get; set; }
    public int[] SpecialtyId { get; set; } = [];
}
