/*
 * An entity address for clients, with numeric city, state and county ids, their optional resolved
 * names, optional coordinates, address type and specialties.
 */
namespace Models.Dto.User;

public class EntityAddressDto
{
    public long Id { get; set; }
    public int Index { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
    public int City { get; set; }
    public int State { get; set; }
    public int County { get; set; }
    public int AddressType { get; set; }
    public string[]? Specialties { get; set; }
    public string? StateName { get; set; }
    public string? CountyName { get; set; }
    public string? CityName { get; set; }
}
