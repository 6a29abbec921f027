/*
 * A referral of a customer from one user (ReferBy) to another (ReferTo), with the target address,
 * an optional assignee, three kinds of notes, a group id, a status and a path type.
 */
using Data.Utility.EnumModels;
using Models.Dto.User;

namespace Models.Dto.Clients;

public class InOutBoundDto
{
    public long Id { get; set; }
    public Guid CustomerId { get; set; }
    public CustomerDto? Customer { get; set; }
    public string ReferById { get; set; }
    public InOutBoundUserDto? ReferBy { get; set; }
    public string ReferToId { get; set; }
    public InOutBoundUserDto? ReferTo { get; set; }
    public EntityAddressDto? ReferToAddress { get; set; }
    public long? AssignToId { get; set; }
    public string? AssignToName { get; set; }
    public string? CustomerNotes { get; set; }
    public string? Notes { get; set; }
    public string? RejectionNotes { get; set; }
    public Guid GroupId { get; set; }
    /// <summary>
    /// Status is the raw int, and EnumStatusModel is an optional status object carried beside it.
    /// </summary>
    public int Status { get; set; }
    public EnumStatusModel? EnumStatusModel { get; set; }
    public int PathType { get; set; }
    public DateTime Created_at { get; set; }
}
