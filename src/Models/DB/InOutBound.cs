using Models.DB.Users;

namespace Models.DB;

public class InOutBound
{
    public long Id { get; set; }
    public Guid CustomerId { get; set; }
    public string? ReferById { get; set; }
    public string? ReferToId { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
    public Guid TenantId { get; set; }
    public User? ReferBy { get; set; }
    public User? ReferTo { get; set; }
    public long? ReferToAddressId { get; set; }
}
