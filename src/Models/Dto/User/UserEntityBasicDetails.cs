using Models.Dto.CategoriesSpecialty;
using Models.VM;

namespace Models.Dto.User;

public class UserEntityBasicDetails
{
    public long Id { get; set; }
    public string? EntityId { get; set; }
    public int EntityType { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }
    public string? ProfileImage { get; set; }
    public DateTime Created_at { get; set; }
    public EntityAddressDto[]? EntityAddresses { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
    public int City { get; set; }
    public int State { get; set; }
    public int County { get; set; }
    public string[]? EntityServiceProviders { get; set; }
    public string? EntityLinkId { get; set; }
    public SPEntityAddressSpecialtyVM[]? LinkEntityAddressesIds { get; set; }
    public string? ServiceProviderEntity { get; set; }
    public CategoryDto? Category { get; set; }
    public EntitySpecialtyDto[]? EntitySpecialties { get; set; }
    public double Rating { get; set; }
    public double TotalRating { get; set; }
}
