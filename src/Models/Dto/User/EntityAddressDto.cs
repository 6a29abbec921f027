namespace Models.Dto.User;

public class EntityAddressDto
{
}
