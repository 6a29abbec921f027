/*
 * Holds a note's text and integer type for the customer given by id.
 */
namespace Models.VM;

public class NotesCustomerVM
{
    public Guid CustomerId { get; set; }
    public string Note { get; set; }
    public int NoteType { get; set; }
}
