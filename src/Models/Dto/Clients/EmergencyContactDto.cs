/*
 * An emergency contact of a client, with a numeric relationship code.
 */
namespace Models.Dto.Clients;

public class EmergencyContactDto
{
    public Guid ClientId { get; set; }
    public string? FullName { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }
    public int RelationshipWithInsured { get; set; }
}
