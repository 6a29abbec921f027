namespace Models.Dto.CategoriesSpecialty;

public class SpecialtyDto
{
}
