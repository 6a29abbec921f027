namespace Models.VM;

public class RoleVM
{
}
