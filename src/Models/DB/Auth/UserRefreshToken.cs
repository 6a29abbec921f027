/*
 * A user's refresh token, with a Guid user id and an expiry time.
 */
namespace Models.DB.Auth;

public class UserRefreshToken
{
    public long Id { get; set; }
    public Guid UserId { get; set; }
    public string? RefreshToken { get; set; }
    public DateTime ExpiresAt { get; set; }
}
