/*
 * A category with an optional display color and an optional list of specialties.
 */
namespace Models.Dto.CategoriesSpecialty;

public class CategoryDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string? Color { get; set; }
    public DateTime Created_at { get; set; }
    public List<SpecialtyDto>? Specialties { get; set; }
}
