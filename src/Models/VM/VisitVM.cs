/*
 * Records a customer visit on a date, with an optional InOutBoundId, notes and creator id.
 */
namespace Models.VM;

public class VisitVM
{
    public Guid CustomerId { get; set; }
    public long? InOutBoundId { get; set; }
    public DateTime VisitDate { get; set; }
    public string? Notes { get; set; }
    public string? CreatedById { get; set; }
}
