namespace Models.VM;

public class EntityVM
{
}
