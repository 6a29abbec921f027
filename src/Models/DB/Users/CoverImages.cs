namespace Models.DB.Users;

public class CoverImages
{
    public int Id { get; set; }
}
