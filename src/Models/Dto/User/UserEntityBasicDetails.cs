namespace Models.Dto.User;

public class UserEntityBasicDetails
{
    public long Id { get; set; }
    public string? EntityId { get; set; }
    public UserBasicDetails? Entity { get; set; }
    public string? AddressLine1 { get; set; }
}
