namespace Models.Dto.Roles;

public class RoleDto
{
}
