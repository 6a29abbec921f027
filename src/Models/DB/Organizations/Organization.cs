namespace Models.DB.Organizations;

public class Organization
{
    public int Id { get; set; }
}
