namespace Models.DB.Users;

public class SPLinkedEntityAddressSpecialty
{
    public long Id { get; set; }
}
