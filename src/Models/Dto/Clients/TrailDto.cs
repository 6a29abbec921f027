/*
 * One entry in a customer's referral trail, with the referring and referred users' ids and names
 * flattened in, plus type, status, comments, notes and dates.
 */
namespace Models.Dto.Clients;

public class TrailDto
{
    public long Id { get; set; }
    public string? Title { get; set; }
    public Guid CustomerId { get; set; }
    public string? ReferById { get; set; }
    public string? ReferByFirstName { get; set; }
    public string? ReferByLastName { get; set; }
    public string? ReferToId { get; set; }
    public string? ReferToFirstName { get; set; }
    public string? ReferToLastName { get; set; }
    public int Type { get; set; }
    public int Status { get; set; }
    public string? Comments { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Date is optional and separate from Created_at, so an entry can have no event date.
    /// </summary>
    public DateTime? Date { get; set; }
    public DateTime Created_at { get; set; }
}
