/*
 * A note's text with its NoteType, without an id or creator.
 */
namespace Models.VM;

public class NotesEntityVM
{
    public string Note { get; set; }
    public int NoteType { get; set; }
}
