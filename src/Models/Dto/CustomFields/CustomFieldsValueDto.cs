/*
 * One custom field's value on a record, with that field's name, type, required flag and order.
 */
namespace Models.Dto.CustomFields;

public class CustomFieldsValueDto
{
    public long Id { get; set; }
    public long CustomFieldsId { get; set; }
    public string? Value { get; set; }
    public string? Name { get; set; }
    public string? Type { get; set; }
    public bool IsRequired { get; set; }
    public int OrderNo { get; set; }
}
