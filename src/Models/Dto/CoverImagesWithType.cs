/*
 * Cover images grouped under one image type; Images starts as an empty array.
 */
namespace Models.Dto;

public class CoverImagesWithType
{
    public string ImageType { get; set; }
    public CoverImagesDto[] Images { get; set; } = [];
}

public class CoverImagesDto
{
    public int Id { get; set; }
    public string ImageType { get; set; }
    public string? Color { get; set; }
    public string Path { get; set; }
}
