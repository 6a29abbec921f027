namespace Models.VM;

public class OrganizationVM
{
}
