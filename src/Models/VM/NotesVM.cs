/*
 * Holds a note's text and integer type, optionally tied to a customer id or a user entity id.
 */
namespace Models.VM;

public class NotesVM
{
    public string Note { get; set; }
    public int NoteType { get; set; }
    public Guid? CustomerId { get; set; }
    public long? UserEntityId { get; set; }
}
