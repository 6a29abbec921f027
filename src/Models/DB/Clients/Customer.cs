namespace Models.DB.Clients;

public class Customer
{
    public Guid Id { get; set; }
}
