/*
 * A selectable cover image of some type, given by a color or a path.
 */
namespace Models.DB.Users;

public class CoverImages
{
    public int Id { get; set; }
    public string ImageType { get; set; }
    public string? Color { get; set; }
    public string? Path { get; set; }
}
