namespace Models.Dto.Clients;

public class ReferralOutboundKPIsDto
{
}
