namespace Models.DB;

public class EntityRequest
{
    public long Id { get; set; }
    public long UserEntityId { get; set; }
}
