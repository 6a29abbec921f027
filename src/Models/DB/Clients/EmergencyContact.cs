/*
 * One customer's emergency contact, linked by ClientId, with name, phone, a relationship code, and
 * creation and update times.
 */
namespace Models.DB.Clients;

public class EmergencyContact
{
    public int Id { get; set; }
    public Guid ClientId { get; set; }
    public Customer? Client { get; set; }
    public string? FullName { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }
    public int RelationshipWithInsured { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
    public DateTime? Updated_at { get; set; }
}
