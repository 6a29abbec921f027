namespace Models.VM;

public class MaterialVM
{
}
