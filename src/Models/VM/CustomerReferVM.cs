namespace Models.VM;

public class CustomerReferVM
{
}
