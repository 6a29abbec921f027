/*
 * An entity offered as a referral target, with its user details, address lines, phone, category,
 * location id, optional network id and the specialties it offers.
 */
using Models.Dto.CategoriesSpecialty;
using Models.Dto.User;

namespace Models.Dto.Clients;

public class ReferralEntityDetails
{
    public long Id { get; set; }
    public UserBasicDetails? Entity { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }
    public int CategoryId { get; set; }
    public int LocationId { get; set; }
    public string? NetworkId { get; set; }
    public SpecialtyReferralDto[]? Specialty { get; set; }
}
