namespace Models.VM;

public class CustomFieldVM
{
}
