/*
 * Pairs a record Id with an optional LinkEntityId to assign.
 */
namespace Models.VM;

public class IOBoundAssignServiceProviderVM
{
    public long Id { get; set; }
    public long? LinkEntityId { get; set; }
}
