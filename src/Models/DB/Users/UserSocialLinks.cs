/*
 * A user's optional web, Facebook, Twitter and LinkedIn links, tied to the user by a nullable
 * string id.
 */
namespace Models.DB.Users;

public class UserSocialLinks
{
    public int Id { get; set; }
    public string? UserId { get; set; }
    public string? WebLink { get; set; }
    public string? FacebookLink { get; set; }
    public string? TwitterLink { get; set; }
    public string? LinkedInLink { get; set; }
}
