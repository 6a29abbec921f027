/*
 * Custom field ids with their order numbers, all under one TargetType value.
 */
namespace Models.VM;

public class CustomFieldActiveVM
{
    public int TargetType { get; set; }
    public List<CustomFieldActiveSorted>? CustomFields { get; set; }
}

public class CustomFieldActiveSorted
{
    public long Id { get; set; }
    public int OrderNo { get; set; }
}
