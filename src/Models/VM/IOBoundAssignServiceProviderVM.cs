namespace Models.VM;

public class IOBoundAssignServiceProviderVM
{
}
