namespace Models.Dto.CategoriesSpecialty;

public class CategoryDto
{
}
