namespace Models.DB.Users;

public class EntityAddress
{
    public long Id { get; set; }
    public int Index { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
}
