namespace Models.DB.Users;

public class UserSocialLinks
{
    public int Id { get; set; }
}
