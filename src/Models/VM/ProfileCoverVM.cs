namespace Models.VM;

public class ProfileCoverVM
{
}
