namespace Models.DB.CustomFields;

public class CustomFields
{
    public long Id { get; set; }
}
