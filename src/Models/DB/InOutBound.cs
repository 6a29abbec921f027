using Models.DB.Clients;

namespace Models.DB;

public class InOutBound
{
    public long Id { get; set; }
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public string? ReferById { get; set; }
    public string? ReferToId { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
}
