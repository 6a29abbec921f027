/*
 * Customer dashboard figures: integer customer counts, satisfaction and likelihood scores as
 * doubles, and three breakdowns held as strings.
 */
namespace Models.Dto.Clients;

public class CustomerKPIsDto
{
    public int ActiveCustomers { get; set; }
    public int SatisfiedCustomers { get; set; }
    public int DissatisfiedCustomers { get; set; }
    public int NeutralCustomers { get; set; }
    public double AvgCustomerSatisfication { get; set; }
    public double LikelihoodRecommendReferral { get; set; }
    public double LikelihoodReturnProvider { get; set; }
    public double ProviderServiceSatisfication { get; set; }
    /// <summary>
    /// The breakdowns start empty rather than null, so a report with no data still serializes them
    /// as empty text.
    /// </summary>
    public string LeadSourceBreakdown { get; set; } = string.Empty;
    public string PreferredContactMethod { get; set; } = string.Empty;
    public string LanguagePreference { get; set; } = string.Empty;
}
