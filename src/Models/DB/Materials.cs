namespace Models.DB;

public class Materials
{
    public long Id { get; set; }
}
