/*
 * Profile coordinates, both optional and sent as strings.
 */
namespace Models.VM;

public class ProfileVM
{
    public string? Latitude { get; set; }
    public string? Longitude { get; set; }
}
