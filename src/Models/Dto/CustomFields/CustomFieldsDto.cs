/*
 * A custom field definition: name, type string, numeric target type, required and active flags,
 * and order.
 */
namespace Models.Dto.CustomFields;

public class CustomFieldsDto
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string Type { get; set; }
    public int TargetType { get; set; }
    public bool IsRequired { get; set; }
    public bool Active { get; set; }
    public int OrderNo { get; set; }
}
