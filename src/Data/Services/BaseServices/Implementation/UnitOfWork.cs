/*
 * Entity Framework Core implementation of IUnitOfWork: it exposes a settable repository property
 * per entity and wraps ApplicationDbContext for saving and explicit transactions. A single
 * nullable field tracks the open transaction, so calls must go begin, then commit or rollback.
 * Both finishing paths dispose the transaction and clear the field, which lets a new begin succeed
 * afterwards.
 */
using Database;
using Microsoft.EntityFrameworkCore.Storage;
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
public class UnitOfWork : IUnitOfWork
{
    public IRepository<UserRefreshToken, long> UserRefreshToken { get; set; }
    public IRepository<Location, int> Location { get; set; }
    public IRepository<Category, int> Category { get; set; }
    public IRepository<Specialty, int> Specialty { get; set; }
    public IRepository<Customer, Guid> Client { get; set; }
    public IRepository<EmergencyContact, int> EmergencyContact { get; set; }
    public IRepository<User, string> User { get; set; }
    public IRepository<Role, string> Role { get; set; }
    public IRepository<RoleAccess, int> RoleAccess { get; set; }
    public IRepository<Settings, int> Settings { get; set; }
    //Entities
    public IRepository<UserEntity, long> UserEntity { get; set; }
    public IRepository<EntitySpecialty, long> EntitySpecialty { get; set; }
    public IRepository<Attachments, long> Attachments { get; set; }
    public IRepository<InOutBound, long> InOutBound { get; set; }
    //Notifications
    public IRepository<Notification, long> Notification { get; set; }
    //Organization
    public IRepository<Organization, int> Organization { get; set; }
    //Materials
    public IRepository<Materials, long> Materials { get; set; }
    public IRepository<UserSocialLinks, int> UserSocialLinks { get; set; }
    //Notes
    public IRepository<Notes, long> Notes { get; set; }
    public IRepository<CoverImages, int> CoverImages { get; set; }
    public IRepository<CategoryColor, int> CategoryColor { get; set; }
    public IRepository<EntityRequest, long> EntityRequest { get; set; }
    public IRepository<UserTwoFactorAuth, long> UserTwoFactorAuth { get; set; }
    public IRepository<TokenBlacklist, long> TokenBlacklist { get; set; }
    public IRepository<Trail, long> Trail { get; set; }
    public IRepository<Appointment, long> Appointment { get; set; }
    public IRepository<Visits, long> Visits { get; set; }
    public IRepository<CustomFields, long> CustomFields { get; set; }
    public IRepository<CustomerCustomFields, long> CustomerCustomFields { get; set; }
    public IRepository<EntityCustomFields, long> EntityCustomFields { get; set; }
    public IRepository<SPLinkedEntityAddress, long> SPLinkedEntityAddress { get; set; }
    public IRepository<SPLinkedEntityAddressSpecialty, long> SPLinkedEntityAddressSpecialty { get; set; }
    public IRepository<EntityAddress, long> EntityAddress { get; set; }
    public IRepository<OTPValidation, int> OTPValidation { get; set; }
    public IRepository<Tenant, int> Tenant { get; set; }
    public IRepository<CustomFieldTableDisplayFields, long> CustomFieldTableDisplayFields { get; set; }

    public IRepository<EntityLocation, long> EntityLocation { get; set; }

    public IRepository<Survey, long> Survey { get; set; }
    public IRepository<SurveyQuestion, long> SurveyQuestion { get; set; }
    public IRepository<CustomerSurvey, long> CustomerSurvey { get; set; }
    public IRepository<CustomerSurveyQuestion, long> CustomerSurveyQuestions { get; set; }
    public IRepository<EntityAddressSpecialty, long> EntityAddressSpecialty { get; set; }

    /// <summary>
    /// All saves and transactions go through this context.
    /// </summary>
    private readonly ApplicationDbContext dBContext;
    /// <summary>
    /// Null when no transaction is open; BeginTransactionAsync sets it and DisposeTransactionAsync
    /// clears it.
    /// </summary>
    private IDbContextTransaction? currentTransaction;
    public UnitOfWork(ApplicationDbContext dB) =>
        this.dBContext = dB;

    /// <summary>
    /// Compares the affected row count with zero, so 0 rows gives false; saving with nothing
    /// pending therefore returns false.
    /// </summary>
    public async Task<bool> SaveChangesAsync() =>
        await dBContext.SaveChangesAsync() > 0;

    /// <summary>
    /// Transactions are not nested: calling this while one is open throws InvalidOperationException
    /// instead of starting another.
    /// </summary>
    public async Task BeginTransactionAsync()
    {
        if (currentTransaction != null)
        {
            throw new InvalidOperationException("A transaction is already in progress.");
        }

        currentTransaction = await dBContext.Database.BeginTransactionAsync();
    }

    /// <summary>
    /// Commits the open transaction; if the commit throws, it rolls back and rethrows, and the
    /// finally block releases the transaction on both paths.
    /// </summary>
    public async Task CommitTransactionAsync()
    {
        if (currentTransaction == null)
        {
            throw new InvalidOperationException("No transaction is in progress.");
        }

        try
        {
            await currentTransaction.CommitAsync();
        }
        catch (Exception)
        {
            // Rollback disposes and clears the transaction itself, so the finally block below
            // finds the field null.
            await RollbackTransactionAsync();
            // A bare throw keeps the original commit exception and its stack trace.
            throw;
        }
        finally
        {
            await DisposeTransactionAsync();
        }
    }

    /// <summary>
    /// Throws when no transaction is open; otherwise it rolls back and releases the transaction
    /// even if the rollback itself throws.
    /// </summary>
    public async Task RollbackTransactionAsync()
    {
        if (currentTransaction == null)
        {
            throw new InvalidOperationException("No transaction is in progress.");
        }

        try
        {
            await currentTransaction.RollbackAsync();
        }
        finally
        {
            await DisposeTransactionAsync();
        }
    }

    private async Task DisposeTransactionAsync()
    {
        // The null check makes a second call do nothing, which happens when a failed commit has
        // already rolled back and disposed the transaction.
        if (currentTransaction != null)
        {
            await currentTransaction.DisposeAsync();
            // Clearing the field lets BeginTransactionAsync start a new transaction.
            currentTransaction = null;
        }
    }
}
