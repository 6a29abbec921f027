namespace Models.DB.Users;

public class UserSocialLinks
{
    public int Id { get; set; }
    public string? UserId { get; set; }
}
