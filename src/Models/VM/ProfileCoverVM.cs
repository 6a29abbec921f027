/*
 * Holds a single integer value for a profile's cover photo.
 */
namespace Models.VM;

public class ProfileCoverVM
{
    public int CoverPhoto { get; set; }
}
