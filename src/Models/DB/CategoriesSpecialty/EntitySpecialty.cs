using Models.DB.Clients;
using Microsoft.EntityFrameworkCore;

namespace Models.DB.CategoriesSpecialty;

public class EntitySpecialty
{
    public long Id { get; set; }
    public int SpecialtyId { get; set; }
    public Specialty? Specialty { get; set; }
    public Guid? CustomerId { get; set; }
    [DeleteBehavior(DeleteBehavior.Cascade)]
    public Customer? Customer { get; set; }
}
