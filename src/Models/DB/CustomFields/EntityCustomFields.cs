/*
 * One entity's text value for a custom field; the entity id is a string.
 */
namespace Models.DB.CustomFields;

public class EntityCustomFields
{
    public long Id { get; set; }
    public string? EntityId { get; set; }
    public long CustomFieldsId { get; set; }
    public CustomFields? CustomFields { get; set; }
    public string? Value { get; set; }
}
