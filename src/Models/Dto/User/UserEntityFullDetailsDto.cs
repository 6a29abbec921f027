namespace Models.Dto.User;

public class UserEntityFullDetailsDto
{
}
