using Microsoft.AspNetCore.Identity;

namespace Models.DB.Roles;

public class Role : IdentityRole
{
    public string? UserId { get; set; }
}
