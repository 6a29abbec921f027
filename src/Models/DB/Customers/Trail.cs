namespace Models.DB.Customers;

public class Trail
{
    public long Id { get; set; }
}
