namespace Models.DB;

public class Attachments
{
    public long Id { get; set; }
}
