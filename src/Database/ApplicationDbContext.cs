/*
 * EF Core context over the SQLite database. It is built on the Identity context with User, Role
 * and string keys, so the Identity tables sit beside the application's own. This class has no
 * OnModelCreating override, so tables, keys and relationships follow EF conventions and the
 * attributes on the model types. Program.cs creates the schema with EnsureCreated. The sets cover
 * customers and their custom fields and surveys, referrals and trails, entities, notes, files and
 * notifications, plus authentication data such as refresh tokens, two-factor settings, one-time
 * codes and blacklisted tokens.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Models.DB;
using Models.DB.Auth;
using Models.DB.CategoriesSpecialty;
using Models.DB.Clients;
using Models.DB.Customers;
using Models.DB.CustomFields;
using Models.DB.Organizations;
using Models.DB.Roles;
using Models.DB.Surveys;
using Models.DB.Users;
using Models.Dto.Dashboard;

namespace Database;

/// <summary>
/// The Identity base adds the user, role, claim, login and token tables, keyed by string ids.
/// </summary>
public class ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : IdentityDbContext<User, Role, string>(options)
{
    public DbSet<UserRefreshToken> UserRefreshTokens { get; set; }
    public DbSet<Location> Locations { get; set; }
    public DbSet<Category> Categories { get; set; }
    public DbSet<Specialty> Specialties { get; set; }
    /// <summary>
    /// The Customer set is named Clients, so by convention its table is Clients.
    /// </summary>
    public DbSet<Customer> Clients { get; set; }
    public DbSet<EmergencyContact> EmergencyContacts { get; set; }
    public DbSet<RoleAccess> RoleAccesses { get; set; }
    public DbSet<Settings> Settings { get; set; }
    public DbSet<UserEntity> UserEntities { get; set; }
    public DbSet<EntityLocation> EntityLocations { get; set; }
    public DbSet<EntitySpecialty> EntitySpecialties { get; set; }
    public DbSet<Attachments> Attachments { get; set; }
    public DbSet<InOutBound> InOutBounds { get; set; }
    public DbSet<Notification> Notifications { get; set; }
    public DbSet<Organization> Organizations { get; set; }
    public DbSet<Materials> Materials { get; set; }
    public DbSet<UserSocialLinks> UserSocialLinks { get; set; }
    public DbSet<Notes> Notes { get; set; }
    public DbSet<CoverImages> CoverImages { get; set; }
    public DbSet<CategoryColor> CategoryColors { get; set; }
    public DbSet<EntityRequest> EntityRequests { get; set; }
    public DbSet<UserTwoFactorAuth> UserTwoFactorAuths { get; set; }
    public DbSet<TokenBlacklist> TokenBlacklists { get; set; }
    public DbSet<Trail> Trails { get; set; }
    public DbSet<Appointment> Appointments { get; set; }
    public DbSet<Visits> Visits { get; set; }
    public DbSet<OTPValidation> OTPValidations { get; set; }
    public DbSet<Tenant> Tenants { get; set; }
    public DbSet<CustomFields> CustomFields { get; set; }
    public DbSet<CustomerCustomFields> CustomerCustomFields { get; set; }
    public DbSet<EntityCustomFields> EntityCustomFields { get; set; }
    public DbSet<SPLinkedEntityAddress> SPLinkedEntityAddresses { get; set; }
    public DbSet<SPLinkedEntityAddressSpecialty> SPLinkedEntityAddressSpecialties { get; set; }
    public DbSet<EntityAddress> EntityAddresses { get; set; }
    public DbSet<EntityAddressSpecialty> EntityAddressSpecialties { get; set; }
    public DbSet<Survey> Surveys { get; set; }
    public DbSet<SurveyQuestion> SurveyQuestions { get; set; }
    public DbSet<CustomerSurvey> CustomerSurveys { get; set; }
    public DbSet<CustomerSurveyQuestion> CustomerSurveyQuestions { get; set; }
    public DbSet<CustomFieldTableDisplayFields> CustomFieldTableDisplayFields { get; set; }
    /// <summary>
    /// DashboardReport comes from the Models.Dto.Dashboard namespace but is mapped as a table like
    /// the other sets.
    /// </summary>
    public DbSet<DashboardReport> DashboardReports { get; set; }
}
