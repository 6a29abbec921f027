namespace Models.DB.Users;

public class EntityAddressSpecialty
{
    public long Id { get; set; }
}
