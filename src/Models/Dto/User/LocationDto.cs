/*
 * A saved map location as returned to clients, with required coordinates, status and creation
 * time.
 */
namespace Models.Dto.User;

public class LocationDto
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string? MapLocation { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public int Status { get; set; }
    public DateTime Created_at { get; set; }
}
