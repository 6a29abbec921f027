/*
 * A note with its type, creation time and its creator's id and names flattened beside it.
 */
namespace Models.Dto;

public class NotesDto
{
    public long Id { get; set; }
    public string Note { get; set; }
    public int NoteType { get; set; }
    public string? CreatedById { get; set; }
    public string? CreatedByFirstName { get; set; }
    public string? CreatedByLastName { get; set; }
    public DateTime Created_at { get; set; }
}
