/*
 * A referral of a customer from one user to another within a tenant. It carries an optional target
 * address, assignee and parent entity, customer, general and rejection notes, a status code and an
 * acceptance date.
 */
using Models.DB.Clients;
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
    public Customer? Customer { get; set; }
    public string? ParentEntityId { get; set; }
    public long? AssignToId { get; set; }
    public string? CustomerNotes { get; set; }
    public string? Notes { get; set; }
    public string? RejectionNotes { get; set; }
    /// <summary>
    /// Several rows may share a GroupId; PathType and PathOrder are stored alongside it as
    /// integers.
    /// </summary>
    public Guid GroupId { get; set; }
    public int Status { get; set; }
    public int PathType { get; set; }
    public int PathOrder { get; set; }
    public bool IsReinitiate { get; set; }
    public string? CreatedById { get; set; }
    public DateTime? AcceptanceDate { get; set; }
    public DateTime? Updated_at { get; set; }
}
