/*
 * Defines a custom field: its name, type, target, whether it is required, display order and owning
 * user.
 */
namespace Models.DB.CustomFields;

public class CustomFields
{
    public long Id { get; set; }
    public string Name { get; set; }
    public string Type { get; set; }
    public int TargetType { get; set; }
    public bool IsRequired { get; set; }
    /// <summary>
    /// New fields start active.
    /// </summary>
    public bool Active { get; set; } = true;
    public int OrderNo { get; set; }
    public string? UserId { get; set; }
}
