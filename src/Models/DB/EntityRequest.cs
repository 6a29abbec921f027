namespace Models.DB;

public class EntityRequest
{
    public long Id { get; set; }
}
