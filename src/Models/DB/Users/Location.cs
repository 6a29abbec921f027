/*
 * A user's saved map location with required coordinates; Status starts at 1 and Created_at at the
 * UTC time of construction, while Updated_at stays null until set.
 */
namespace Models.DB.Users;

public class Location
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string? MapLocation { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public int Status { get; set; } = 1;
    public string UserId { get; set; }
    public string? CreatedById { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
    public DateTime? Updated_at { get; set; }
}
