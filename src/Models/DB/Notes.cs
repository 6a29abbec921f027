/*
 * A typed note owned by a user, optionally tied to a customer or user entity, with its creator.
 */
using Models.DB.Users;

namespace Models.DB;

public class Notes
{
    public long Id { get; set; }
    public string Note { get; set; }
    public int NoteType { get; set; }
    public string UserId { get; set; }
    public string? CreatedById { get; set; }
    public User? CreatedBy { get; set; }
    public Guid? CustomerId { get; set; }
    public long? UserEntityId { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
}
