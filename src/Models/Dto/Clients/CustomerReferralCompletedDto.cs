/*
 * A completed referral's customer id, optional name, email and language, and the user entity
 * involved.
 */
namespace Models.Dto.Clients;

public class CustomerReferralCompletedDto
{
    public Guid CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public string? CustomerEmail { get; set; }
    public long UserEntityId { get; set; }
    public int? CustomerLanguage { get; set; }
}
