namespace Models.Dto.User;

public class UserEntityBasicDetails
{
}
