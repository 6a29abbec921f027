/*
 * A status change for record Id, with BoundType and optional rejection notes.
 */
namespace Models.VM;

public class IOBoundStatusVM
{
    public long Id { get; set; }
    public int Status { get; set; }
    public int BoundType { get; set; }
    public string? RejectionNotes { get; set; }
}
