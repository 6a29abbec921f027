/*
 * A role's name with an optional id and RoleAccessDto entries.
 */
using Models.Dto.Roles;

namespace Models.VM;

public class RoleVM
{
    public string? Id { get; set; }
    public string Name { get; set; }
    public List<RoleAccessDto>? RoleAccess { get; set; }
}
