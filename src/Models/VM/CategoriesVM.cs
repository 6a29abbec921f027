/*
 * A category with its colour and an optional list of specialties.
 */
namespace Models.VM;

public class CategoriesVM
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string? Color { get; set; }
    public List<SpecialtyVM>? Specialties { get; set; }
}
