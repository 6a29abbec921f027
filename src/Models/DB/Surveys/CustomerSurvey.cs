/*
 * Stores one customer's survey under a tenant, tied to a customer and to the user entity being
 * reviewed, with its answered question sections.
 */
using Models.DB.Clients;
using Models.DB.Users;

namespace Models.DB.Surveys;

public class CustomerSurvey
{
    public long Id { get; set; }
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public long UserEntityId { get; set; }
    public UserEntity? UserEntity { get; set; }
    public Guid TenantId { get; set; }
    /// <summary>
    /// Set to the UTC time when the object is constructed.
    /// </summary>
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
    public List<CustomerSurveyQuestion> CustomerSurveyQuestions { get; set; } = [];
}
