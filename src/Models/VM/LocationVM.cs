/*
 * A location's title, map location text and string coordinates.
 */
namespace Models.VM;

public class LocationVM
{
    public string Title { get; set; }
    public string? MapLocation { get; set; }
    public string? Latitude { get; set; }
    public string? Longitude { get; set; }
}
