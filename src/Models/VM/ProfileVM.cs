namespace Models.VM;

public class ProfileVM
{
}
