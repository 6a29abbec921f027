/*
 * A stored file's path, name, extension and description, optionally tied to a user, a user entity
 * or a customer. CreatedBy is plain text, not a navigation.
 */
namespace Models.DB;

public class Materials
{
    public long Id { get; set; }
    public string Path { get; set; }
    public string? Name { get; set; }
    public string? FileExtension { get; set; }
    public string? Description { get; set; }
    public string? CreatedBy { get; set; }
    public string? UserId { get; set; }
    public long? UserEntityId { get; set; }
    public Guid? CustomerId { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
}
