namespace Models.Dto;

public class NotesDto
{
    public long Id { get; set; }
}
