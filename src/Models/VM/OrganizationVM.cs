/*
 * Gathers an organization's address, phone, category, rating, coordinates, location and optional
 * attachment id in one object; SpecialtyIds starts as an empty array rather than null.
 */
namespace Models.VM;

public class OrganizationVM
{
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public int CategoryId { get; set; }
    public int Rating { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public long? attachmentId { get; set; }
    public int LocationId { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }
    public int[] SpecialtyIds { get; set; } = [];
}
