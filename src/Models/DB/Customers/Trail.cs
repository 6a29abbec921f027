/*
 * One history entry for a customer: a title, type and status codes, who referred to whom, who made
 * the change, comments, notes and an optional date.
 */
using Models.DB.Clients;
using Models.DB.Users;

namespace Models.DB.Customers;

public class Trail
{
    public long Id { get; set; }
    public string? Title { get; set; }
    public Guid CustomerId { get; set; }
    public string? ReferById { get; set; }
    public string? ReferToId { get; set; }
    public string? ChangedById { get; set; }
    public int Type { get; set; }
    public int Status { get; set; }
    public string? Comments { get; set; }
    public string? Notes { get; set; }
    public Customer? Customer { get; set; }
    public User? ReferBy { get; set; }
    public User? ReferTo { get; set; }
    /// <summary>
    /// Date is optional and separate from Created_at, which is fixed when the object is
    /// constructed.
    /// </summary>
    public DateTime? Date { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
}
