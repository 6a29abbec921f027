namespace Models.DB.Users;

public class EntityLocation
{
    public long Id { get; set; }
}
