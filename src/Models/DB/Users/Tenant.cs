namespace Models.DB.Users;

public class Tenant
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
}
