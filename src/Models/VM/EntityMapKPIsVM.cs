namespace Models.VM;

public class EntityMapKPIsVM
{
}
