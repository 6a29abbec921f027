/*
 * Whether a user's two-factor authentication is on, and its numeric type.
 */
namespace Models.DB.Auth;

public class UserTwoFactorAuth
{
    public long Id { get; set; }
    public string UserId { get; set; }
    public bool IsEnabled { get; set; }
    public int Type { get; set; }
}
