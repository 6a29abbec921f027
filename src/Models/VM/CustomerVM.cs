namespace Models.VM;

public class CustomerVM
{
}
