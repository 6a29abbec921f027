/*
 * A request of one user entity, with its type, status and JsonObj payload.
 */
namespace Models.Dto;

public class RequestDto
{
    public long Id { get; set; }
    public long UserEntityId { get; set; }
    public int RequestType { get; set; }
    public int Status { get; set; }
    public string? JsonObj { get; set; }
}
