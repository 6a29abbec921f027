namespace Models.VM;

public class LocationVM
{
}
