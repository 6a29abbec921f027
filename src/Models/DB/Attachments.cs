/*
 * A stored file path with an optional owning user and a UTC creation time.
 */
using Models.DB.Users;

namespace Models.DB;

public class Attachments
{
    public long Id { get; set; }
    public string Path { get; set; }
    public string? UserId { get; set; }
    public User? User { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
}
