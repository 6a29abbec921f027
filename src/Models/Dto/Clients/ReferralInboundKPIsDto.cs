/*
 * Inbound referral dashboard counts, an integer acceptance rate and the share of completed
 * services as a double.
 */
namespace Models.Dto.Clients;

public class ReferralInboundKPIsDto
{
    public int TotalCount { get; set; }
    public int PendingReferrals { get; set; }
    public int AcceptanceRate { get; set; }
    public int EscalatedReferrals { get; set; }
    public int ServiceCompleted { get; set; }
    public double ServiceCompletedPercentage { get; set; }
}
