namespace Models.VM;

/// <summary>An entity (or an update of one) that an entity asks the admin to add.</summary>
public class RequestEntityVM
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
}
