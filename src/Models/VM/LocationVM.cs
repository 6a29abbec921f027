namespace Models.VM;

public class LocationVM
{
    public string Title { get; set; }
}
