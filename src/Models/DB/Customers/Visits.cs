/*
 * A customer visit on a date, optionally tied to an InOutBound row, with notes and its creator.
 */
namespace Models.DB.Customers;

public class Visits
{
    public long Id { get; set; }
    public Guid CustomerId { get; set; }
    public long? InOutBoundId { get; set; }
    public DateTime VisitDate { get; set; }
    public string? Notes { get; set; }
    public string? CreatedById { get; set; }
}
