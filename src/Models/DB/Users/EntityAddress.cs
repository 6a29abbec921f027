namespace Models.DB.Users;

public class EntityAddress
{
    public long Id { get; set; }
}
