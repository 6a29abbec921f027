namespace Models.Dto.Clients;

public class InOutBoundDto
{
}
