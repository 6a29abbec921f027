/*
 * An Identity role extended with an owning user id, display name, creation time and access grants.
 */
using Microsoft.AspNetCore.Identity;

namespace Models.DB.Roles;

public class Role : IdentityRole
{
    public string? UserId { get; set; }
    public string? DisplayName { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
    public List<RoleAccess>? RoleAccesses { get; set; }
}
