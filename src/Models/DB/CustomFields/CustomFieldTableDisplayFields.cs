namespace Models.DB.CustomFields;

public class CustomFieldTableDisplayFields
{
    public long Id { get; set; }
}
