namespace Models.Dto.Clients;

public class CustomerDto
{
}
