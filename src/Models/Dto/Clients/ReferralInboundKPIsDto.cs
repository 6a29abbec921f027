namespace Models.Dto.Clients;

public class ReferralInboundKPIsDto
{
}
