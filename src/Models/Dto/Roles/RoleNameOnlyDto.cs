/*
 * A role's id and name only, for short lists.
 */
namespace Models.Dto.Roles;

public class RoleNameOnlyDto
{
    public string Id { get; set; }
    public string Name { get; set; }
}
