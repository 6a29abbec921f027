namespace Models.DB.Users;

public class UserEntity
{
    public long Id { get; set; }
}
