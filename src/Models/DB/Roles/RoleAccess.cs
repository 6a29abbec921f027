namespace Models.DB.Roles;

public class RoleAccess
{
    public int Id { get; set; }
}
