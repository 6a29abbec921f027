/*
 * A token string recorded as blacklisted, with the time it was added.
 */
namespace Models.DB;

public class TokenBlacklist
{
    public long Id { get; set; }
    public string Token { get; set; }
    public DateTime BlacklistedAt { get; set; }
}
