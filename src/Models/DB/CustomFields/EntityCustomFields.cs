namespace Models.DB.CustomFields;

public class EntityCustomFields
{
    public long Id { get; set; }
    public string? EntityId { get; set; }
}
