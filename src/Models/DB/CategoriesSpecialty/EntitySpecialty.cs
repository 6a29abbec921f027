/*
 * Links a specialty to a customer or a user entity through two nullable keys, with a flag for
 * address-linked rows.
 */
using Models.DB.Clients;
using Microsoft.EntityFrameworkCore;
using Models.DB.Users;

namespace Models.DB.CategoriesSpecialty;

public class EntitySpecialty
{
    public long Id { get; set; }
    public int SpecialtyId { get; set; }
    public Specialty? Specialty { get; set; }
    public Guid? CustomerId { get; set; }
    /// <summary>
    /// Deleting the customer deletes these link rows too.
    /// </summary>
    [DeleteBehavior(DeleteBehavior.Cascade)]
    public Customer? Customer { get; set; }
    public long? UserEntityId { get; set; }
    public UserEntity? UserEntity { get; set; }
    public bool IsLinkedToAddress { get; set; }
}
