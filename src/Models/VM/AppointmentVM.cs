/*
 * An appointment for a customer on a date, with an optional in-out-bound id, notes and creator.
 */
namespace Models.VM;

public class AppointmentVM
{
    public Guid CustomerId { get; set; }
    public long? InOutBoundId { get; set; }
    public DateTime AppointmentDate { get; set; }
    public string? Notes { get; set; }
    public string? CreatedById { get; set; }
}
