/*
 * Inputs for issuing a JSON Web Token: the user's identity, role, parent and owner, timezone,
 * tenant and notification flags, followed by the expiry in days and the key, issuer and audience.
 */
namespace Models.Dto;

public class JwtToken
{
    public string UserId { get; set; }
    public string UserEmail { get; set; }
    public string UserName { get; set; }
    public string RoleName { get; set; }
    public string ParentId { get; set; }
    public string OwnerId { get; set; }
    public string ParentRoleName { get; set; }
    public string Timezone { get; set; }
    public Guid? TenantId { get; set; }
    public bool NotificationByEmail { get; set; }
    public bool NotificationByPhone { get; set; }
    /// <summary>
    /// ExpiryDays, JwtKey, Issuer and Audience are token settings, not facts about the user.
    /// </summary>
    public int ExpiryDays { get; set; }
    public string JwtKey { get; set; }
    public string Issuer { get; set; }
    public string Audience { get; set; }
}
