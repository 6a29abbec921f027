/*
 * The application user, built on ASP.NET Core Identity's IdentityUser, with an optional tenant,
 * settings, two-factor data, cover image, profile fields and specialties.
 */
using Microsoft.AspNetCore.Identity;
using Models.DB.Auth;
using Models.DB.CategoriesSpecialty;

namespace Models.DB.Users;

public class User : IdentityUser
{
    /// <summary>
    /// TenantId is nullable, so a user need not belong to a tenant.
    /// </summary>
    public Guid? TenantId { get; set; }
    public Tenant? Tenant { get; set; }
    public Settings? Settings { get; set; }
    public UserTwoFactorAuth? UserTwoFactorAuth { get; set; }
    public int? CoverImagesId { get; set; }
    public CoverImages? CoverImages { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public int Status { get; set; }
    public string? ParentId { get; set; }
    public string? ProfileImage { get; set; }
    public List<EntitySpecialty> EntitySpecialty { get; set; } = [];
}
