/*
 * An attachment's id, stored path and optional owning user id.
 */
namespace Models.Dto;

public class AttachmentDto
{
    public long Id { get; set; }
    public string Path { get; set; }
    public string? UserId { get; set; }
}
