/*
 * One column's visibility and position in a table, stored under a parent id and a target type.
 */
namespace Models.DB.CustomFields;

public class CustomFieldTableDisplayFields
{
    public long Id { get; set; }
    public string ParentId { get; set; }
    /// <summary>
    /// This is negative for fixed columns; otherwise it holds a custom field id.
    /// </summary>
    public long ColumnId { get; set; }
    public bool IsActive { get; set; }
    public int OrderNo { get; set; }
    public int TargetType { get; set; }
}
