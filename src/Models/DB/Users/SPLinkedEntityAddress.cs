/*
 * Links a service provider, itself a user entity, to an entity address, with the provider's
 * specialties offered at that address.
 */
namespace Models.DB.Users;

public class SPLinkedEntityAddress
{
    public long Id { get; set; }
    public long ServiceProviderId { get; set; }
    public UserEntity? ServiceProvider { get; set; }
    public long EntityAddressId { get; set; }
    public EntityAddress? EntityAddress { get; set; }
    public List<SPLinkedEntityAddressSpecialty> SPLinkedEntityAddressSpecialties { get; set; } = [];
}
