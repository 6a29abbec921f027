namespace Models.Dto.Roles;

public class RoleNameOnlyDto
{
}
