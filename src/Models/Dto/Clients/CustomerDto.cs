/*
 * Customer record as exchanged with clients: identity, address lines, two phones with country
 * codes, demographics, flags, contact and language preferences, inquiry details and service
 * industry.
 */
namespace Models.Dto.Clients;

public class CustomerDto
{
    public Guid Id { get; set; }
    public string ClientRefId { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string CountryCode { get; set; }
    public string Phone { get; set; }
    /// <summary>
    /// PhoneWithCountryCode and PhoneWithCountryCode2 are plain fields and are not computed here,
    /// so whoever fills them must keep them in step with the matching CountryCode and Phone pair.
    /// </summary>
    public string PhoneWithCountryCode { get; set; }
    public string CountryCode2 { get; set; }
    public string Phone2 { get; set; }
    public string PhoneWithCountryCode2 { get; set; }
    public DateTime? DOB { get; set; }
    public int? Gender { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
    /// <summary>
    /// These flags default to false when a request omits them.
    /// </summary>
    public bool CommunicationChannels { get; set; }
    public bool PrivacyRegulation { get; set; }
    public bool IPLogging { get; set; }
    public int PreferredContact { get; set; }
    public int? PreferredLanguage { get; set; }
    public int ServiceInquiryInfo { get; set; }
    public string? ServiceInquiryInfoWebsite { get; set; }
    public DateTime? InquiryDate { get; set; }
    public string InquiryDetails { get; set; }
    /// <summary>
    /// ServiceIndustry is a numeric id; ServiceIndustryName and ServiceSpecialtyName are optional
    /// display values beside it.
    /// </summary>
    public int ServiceIndustry { get; set; }
    public string? ServiceIndustryName { get; set; }
    public string[]? ServiceSpecialtyName { get; set; }
    public bool IsReferred { get; set; }
    public DateTime Created_at { get; set; }
}
