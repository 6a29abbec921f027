/*
 * A tenant's category with an optional colour, its creator, a UTC creation time and the
 * specialties under it.
 */
using Models.DB.Users;

namespace Models.DB.CategoriesSpecialty;

public class Category
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string? Color { get; set; }
    public Guid TenantId { get; set; }
    public string? CreatedById { get; set; }
    public User? CreatedBy { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
    public List<Specialty> Specialties { get; set; } = [];
}
