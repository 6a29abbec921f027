/*
 * Outbound referral dashboard figures: total, pending, pending-connection, late, escalated and
 * completed counts, an integer acceptance rate and a double completion percentage.
 */
namespace Models.Dto.Clients;

public class ReferralOutboundKPIsDto
{
    public int TotalCount { get; set; }
    public int PendingReferrals { get; set; }
    public int PendingConnection { get; set; }
    public int LateAcceptance { get; set; }
    public int AcceptanceRate { get; set; }
    public int EscalatedReferrals { get; set; }
    public int ServiceCompletedCount { get; set; }
    public double ServiceCompletedPercentage { get; set; }
}
