namespace Models.Dto.Clients;

public class CustomerReferralDto
{
}
