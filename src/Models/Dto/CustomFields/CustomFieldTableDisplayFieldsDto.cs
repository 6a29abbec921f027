/*
 * A custom field's display entry in a table, with an active flag and an order number.
 */
namespace Models.Dto.CustomFields;

public class CustomFieldTableDisplayFieldsDto
{
    public long Id { get; set; }
    public string Name { get; set; }
    public bool IsActive { get; set; }
    public int OrderNo { get; set; }
}
