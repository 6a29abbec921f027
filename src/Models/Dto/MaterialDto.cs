/*
 * A material file's id, name, extension, description, creator and creation time.
 */
namespace Models.Dto;

public class MaterialDto
{
    public long Id { get; set; }
    public string? Name { get; set; }
    public string? FileExtension { get; set; }
    public string? Description { get; set; }
    public string? CreateBy { get; set; }
    public DateTime Created_At { get; set; }
}
