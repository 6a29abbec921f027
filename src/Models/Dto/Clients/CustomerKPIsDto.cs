namespace Models.Dto.Clients;

public class CustomerKPIsDto
{
}
