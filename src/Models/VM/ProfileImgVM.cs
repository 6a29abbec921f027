namespace Models.VM;

public class ProfileImgVM
{
}
