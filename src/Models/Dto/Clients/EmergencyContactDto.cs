namespace Models.Dto.Clients;

public class EmergencyContactDto
{
}
