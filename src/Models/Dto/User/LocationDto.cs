namespace Models.Dto.User;

public class LocationDto
{
}
