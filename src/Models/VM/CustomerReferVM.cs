/*
 * A request to refer a customer to entity addresses and admins, with a path type and two kinds of
 * notes.
 */
using Models.Dto.Clients;

namespace Models.VM;

public class CustomerReferVM
{
    public Guid CustomerId { get; set; }
    public CustomerReferEntityAddressDto[]? EntitiesIdAddress { get; set; }
    public string[]? AdminId { get; set; }
    public int PathType { get; set; }
    public string? CustomerNotes { get; set; }
    public string? Notes { get; set; }
}
