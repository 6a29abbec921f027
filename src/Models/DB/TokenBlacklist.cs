namespace Models.DB;

public class TokenBlacklist
{
    public long Id { get; set; }
}
