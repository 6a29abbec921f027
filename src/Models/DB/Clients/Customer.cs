namespace Models.DB.Clients;

public class Customer
{
    public Guid Id { get; set; }
    public string? UserId { get; set; }
}
