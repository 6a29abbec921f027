namespace Models.Dto.CategoriesSpecialty;

public class CategoryDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Color { get; set; }
}
