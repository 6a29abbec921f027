namespace Models.DB.Users;

public class Location
{
    public int Id { get; set; }
}
