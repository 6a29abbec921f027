namespace Models.VM;

public class IOBoundStatusVM
{
}
