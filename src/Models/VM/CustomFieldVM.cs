/*
 * A custom field definition: name, type, target, required flag and order.
 */
namespace Models.VM;

public class CustomFieldVM
{
    public string Name { get; set; }
    public string Type { get; set; }
    public int TargetType { get; set; }
    public bool IsRequired { get; set; }
    public int OrderNo { get; set; }
}
