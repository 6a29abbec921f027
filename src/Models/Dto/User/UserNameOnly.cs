namespace Models.Dto.User;

public class UserNameOnly
{
}
