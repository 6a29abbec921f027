namespace Models.Dto.Clients;

public class ReferralEntityDetails
{
}
