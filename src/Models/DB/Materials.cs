namespace Models.DB;

public class Materials
{
    public long Id { get; set; }
    public long UserEntityId { get; set; }
}
