/*
 * Join row that links one entity address to one entity specialty, so an address can offer several
 * specialties.
 */
using Models.DB.CategoriesSpecialty;

namespace Models.DB.Users;

public class EntityAddressSpecialty
{
    public long Id { get; set; }
    public long EntityAddressId { get; set; }
    public EntityAddress? EntityAddress { get; set; }
    public long EntitySpecialtyId { get; set; }
    public EntitySpecialty? EntitySpecialty { get; set; }
}
