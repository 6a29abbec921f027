/*
 * A request raised for a user entity. Its data is carried as JSON text with type and status codes,
 * and it has two optional Notes links: one for the request and one for a rejection.
 */
using Models.DB.Users;

namespace Models.DB;

public class EntityRequest
{
    public long Id { get; set; }
    public long UserEntityId { get; set; }
    public string JsonObj { get; set; }
    public int RequestType { get; set; }
    public int Status { get; set; }
    public UserEntity? UserEntity { get; set; }
    public long? NotesId { get; set; }
    public Notes? Notes { get; set; }
    public long? RejectionNotesId { get; set; }
    public Notes? RejectionNotes { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
    public DateTime? Updated_at { get; set; }
}
