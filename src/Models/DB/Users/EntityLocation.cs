/*
 * A tenant-scoped location record for a user entity, with city, state and county ids, optional
 * location text and an optional creator id.
 */
namespace Models.DB.Users;

public class EntityLocation
{
    public long Id { get; set; }
    public Guid TenantId { get; set; }
    public int City { get; set; }
    public int State { get; set; }
    public int County { get; set; }
    public string? Location { get; set; }
    public long UserEntityId { get; set; }
    public UserEntity? UserEntity { get; set; }
    public string? CreatedById { get; set; }
}
