/*
 * Join row that ties one provider-address link to one specialty; the ServiceProviderSpecialty
 * navigation is typed as EntitySpecialty.
 */
using Models.DB.CategoriesSpecialty;

namespace Models.DB.Users;

public class SPLinkedEntityAddressSpecialty
{
    public long Id { get; set; }
    public long SPLinkedEntityAddressId { get; set; }
    public SPLinkedEntityAddress? SPLinkedEntityAddress { get; set; }
    public long ServiceProviderSpecialtyId { get; set; }
    public EntitySpecialty? ServiceProviderSpecialty { get; set; }
}
