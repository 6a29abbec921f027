namespace Models.VM;

public class CustomFieldInputVM
{
}
