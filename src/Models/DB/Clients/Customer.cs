/*
 * A customer record holding name, contact details, address and coordinates, consent flags, inquiry
 * details and its creator. Each of its two phone numbers is kept alone and again with its country
 * code. Coded choices such as gender, language, contact method, industry and referral source are
 * stored as integers. Related specialties, custom field values, trail entries, notes and materials
 * hang off it as collections.
 */
using Models.DB.CategoriesSpecialty;
using Models.DB.Customers;
using Models.DB.CustomFields;
using Models.DB.Users;

namespace Models.DB.Clients;

public class Customer
{
    /// <summary>
    /// Other tables refer to this Guid key as CustomerId or ClientId.
    /// </summary>
    public Guid Id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public int? PreferredLanguage { get; set; }
    public bool IsReferred { get; set; }
    public string? MiddleName { get; set; }
    public string? ClientRefId { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? CountryCode { get; set; }
    public string? Phone { get; set; }
    public string? PhoneWithCountryCode { get; set; }
    public string? CountryCode2 { get; set; }
    public string? Phone2 { get; set; }
    public string? PhoneWithCountryCode2 { get; set; }
    public DateTime? DOB { get; set; }
    public int? Gender { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
    public bool CommunicationChannels { get; set; }
    public bool PrivacyRegulation { get; set; }
    public bool IPLogging { get; set; }
    public int PreferredContact { get; set; }
    public int ServiceInquiryInfo { get; set; }
    public string? ServiceInquiryInfoWebsite { get; set; }
    public DateTime? InquiryDate { get; set; }
    public string? InquiryDetails { get; set; }
    public int ServiceIndustry { get; set; }
    public int ReferralSource { get; set; }
    public string? CreatedById { get; set; }
    public User? CreatedBy { get; set; }
    /// <summary>
    /// This is set to UTC now when the object is constructed, not when it is saved.
    /// </summary>
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
    public EmergencyContact? EmergencyContact { get; set; }
    /// <summary>
    /// The collections start empty, so code can add to them on a new customer without checking for
    /// null.
    /// </summary>
    public ICollection<EntitySpecialty> ServiceSpecialty { get; set; } = [];
    public ICollection<CustomerCustomFields> CustomerCustomFields { get; set; } = [];
    public ICollection<Trail> Trails { get; set; } = [];
    public ICollection<Notes> Notes { get; set; } = [];
    public ICollection<Materials> Materials { get; set; } = [];
    public string? UserId { get; set; }
}
