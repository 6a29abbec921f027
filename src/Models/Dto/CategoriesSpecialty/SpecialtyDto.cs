namespace Models.Dto.CategoriesSpecialty;

public class SpecialtyDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public int Index { get; set; }
}
