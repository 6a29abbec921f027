namespace Models.DB.Users;

public class SPLinkedEntityAddress
{
    public long Id { get; set; }
}
