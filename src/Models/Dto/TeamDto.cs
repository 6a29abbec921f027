/*
 * A team member: id, optional names and email, status and an optional role with its accesses.
 */
using Models.Dto.Roles;

namespace Models.Dto;

public class TeamDto
{
    public string Id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public int Status { get; set; }
    public RoleDto? Roles { get; set; }
}
