/*
 * A role's id with both its name and a display name.
 */
namespace Models.Dto.Roles;

public class RolesWithDisplayNameDto
{
    public string Id { get; set; }
    public string? Name { get; set; }
    public string? DisplayName { get; set; }
}
