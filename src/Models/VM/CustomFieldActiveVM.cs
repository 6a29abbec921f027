namespace Models.VM;

public class CustomFieldActiveVM
{
}
