namespace Models.Dto.Roles;

public class RolesWithDisplayNameDto
{
}
