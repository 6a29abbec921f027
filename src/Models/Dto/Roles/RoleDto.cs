/*
 * A role with an optional name and an access list; each entry holds create, delete, update and
 * view flags.
 */
namespace Models.Dto.Roles;

public class RoleDto
{
    public string Id { get; set; }
    public string? Name { get; set; }
    public RoleAccessDto[]? RoleAccesses { get; set; }
    public DateTime Created_at { get; set; }
}

public class RoleAccessDto
{
    public int Id { get; set; }
    public bool IsCreate { get; set; }
    public bool IsDelete { get; set; }
    public bool IsUpdate { get; set; }
    public bool IsView { get; set; }
}
