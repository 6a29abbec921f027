namespace Models.Dto.CategoriesSpecialty;

public class CategoryKPIsDto
{
}
