namespace Models.DB.Users;

public class UserEntity
{
    public long Id { get; set; }
    public string? UserId { get; set; }
    public string? EntityId { get; set; }
}
