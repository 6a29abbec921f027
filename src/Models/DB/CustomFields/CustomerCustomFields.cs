namespace Models.DB.CustomFields;

public class CustomerCustomFields
{
    public long Id { get; set; }
}
