namespace Models.Dto.CategoriesSpecialty;

/// <summary>A category (with its specialties) an entity asks the admin to add.</summary>
public class CategoriesRequestDto
{
    public string Name { get; set; }
    public SpecialtyDto[]? Specialties { get; set; }
}
