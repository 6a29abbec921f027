/*
 * Contract that groups one repository per entity type with saving and explicit transaction
 * control, so a service can stage changes across several repositories and persist them together.
 * Key types vary per entity: User and Role use string keys, Customer uses a Guid, and the rest use
 * int or long. Transactions follow a strict order: begin, then exactly one of commit or rollback.
 */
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

namespace Data.Services.BaseServices;
public interface IUnitOfWork
{
    IRepository<UserRefreshToken, long> UserRefreshToken { get; set; }
    IRepository<Location, int> Location { get; set; }
    IRepository<Category, int> Category { get; set; }
    IRepository<Specialty, int> Specialty { get; set; }
    /// <summary>
    /// Named Client but holds Customer rows keyed by Guid; customer lookups, such as the ownership
    /// check in TrailService, go through this property.
    /// </summary>
    IRepository<Customer, Guid> Client { get; set; }
    IRepository<EmergencyContact, int> EmergencyContact { get; set; }
    IRepository<User, string> User { get; set; }
    IRepository<Role, string> Role { get; set; }
    IRepository<RoleAccess, int> RoleAccess { get; set; }
    IRepository<Settings, int> Settings { get; set; }
    //Entitties
    IRepository<UserEntity, long> UserEntity { get; set; }
    IRepository<EntityLocation, long> EntityLocation { get; set; }
    IRepository<EntitySpecialty, long> EntitySpecialty { get; set; }
    IRepository<Attachments, long> Attachments { get; set; }
    IRepository<InOutBound, long> InOutBound { get; set; }
    //Notifications
    IRepository<Notification, long> Notification { get; set; }
    //Organization
    IRepository<Organization, int> Organization { get; set; }
    //Materials
    IRepository<Materials, long> Materials { get; set; }
    IRepository<UserSocialLinks, int> UserSocialLinks { get; set; }
    //Notes
    IRepository<Notes, long> Notes { get; set; }
    IRepository<CoverImages, int> CoverImages { get; set; }
    IRepository<CategoryColor,int> CategoryColor { get; set; }
    IRepository<EntityRequest, long> EntityRequest { get; set; }
    IRepository<UserTwoFactorAuth, long> UserTwoFactorAuth { get; set; }
    IRepository<TokenBlacklist, long> TokenBlacklist { get; set; }
    IRepository<Trail, long> Trail { get; set; }
    IRepository<Appointment, long> Appointment { get; set; }
    IRepository<Visits, long> Visits { get; set; }
    IRepository<OTPValidation, int> OTPValidation { get; set; }
    IRepository<Tenant, int> Tenant { get; set; }
    IRepository<CustomFields, long> CustomFields { get; set; }
    IRepository<CustomerCustomFields, long> CustomerCustomFields { get; set; }
    IRepository<EntityCustomFields, long> EntityCustomFields { get; set; }
    IRepository<SPLinkedEntityAddress, long> SPLinkedEntityAddress { get; set; }
    IRepository<SPLinkedEntityAddressSpecialty, long> SPLinkedEntityAddressSpecialty { get; set; }
    IRepository<EntityAddress, long> EntityAddress { get; set; }
    IRepository<Survey, long> Survey { get; set; }
    IRepository<SurveyQuestion, long> SurveyQuestion { get; set; }
    IRepository<CustomerSurvey, long> CustomerSurvey { get; set; }
    /// <summary>
    /// The property name is plural while the entity type is singular.
    /// </summary>
    IRepository<CustomerSurveyQuestion, long> CustomerSurveyQuestions { get; set; }
    IRepository<CustomFieldTableDisplayFields, long> CustomFieldTableDisplayFields { get; set; }
    IRepository<EntityAddressSpecialty, long> EntityAddressSpecialty { get; set; }


    /// <summary>
    /// True when at least one row was written; false when nothing was pending.
    /// </summary>
    Task<bool> SaveChangesAsync();

    /// <summary>
    /// Only one transaction may be open at a time, and a second begin fails until the first is
    /// committed or rolled back.
    /// </summary>
    Task BeginTransactionAsync();
    /// <summary>
    /// Both commit and rollback require an open transaction and end it, which allows a new begin.
    /// </summary>
    Task CommitTransactionAsync();
    Task RollbackTransactionAsync();
}
