namespace Models.DB;

public class InOutBound
{
    public long Id { get; set; }
}
