namespace Models.VM;

public class SpecialtyVM
{
}
