/*
 * A tenant keyed by Guid, with an optional name, address, phone and coordinates.
 */
namespace Models.DB.Users;

public class Tenant
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
}
