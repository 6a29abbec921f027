namespace Models.DB.Clients;

public class EmergencyContact
{
    public int Id { get; set; }
}
