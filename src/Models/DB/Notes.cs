namespace Models.DB;

public class Notes
{
    public long Id { get; set; }
    public long UserEntityId { get; set; }
}
