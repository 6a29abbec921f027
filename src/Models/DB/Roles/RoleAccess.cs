/*
 * Grants one role create, delete, update and view rights on one access area, identified by
 * AccessId.
 */
namespace Models.DB.Roles;

public class RoleAccess
{
    public int Id { get; set; }
    public int AccessId { get; set; }
    public string RoleId { get; set; }
    public Role? Role { get; set; }
    public bool IsCreate { get; set; }
    public bool IsDelete { get; set; }
    public bool IsUpdate { get; set; }
    public bool IsView { get; set; }
}
