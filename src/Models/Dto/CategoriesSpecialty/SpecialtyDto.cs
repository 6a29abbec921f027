/*
 * A specialty, the category it belongs to and its Index.
 */
namespace Models.Dto.CategoriesSpecialty;

public class SpecialtyDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int CategoryId { get; set; }
    public int Index { get; set; }
}
