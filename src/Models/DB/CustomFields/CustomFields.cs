namespace Models.DB.CustomFields;

public class CustomFields
{
    public long Id { get; set; }
    public string? UserId { get; set; }
}
