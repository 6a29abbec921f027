namespace Models.Dto.Clients;

public class CustomerReferralCompletedDto
{
}
