/*
 * One colour value stored as text, kept as its own row.
 */
namespace Models.DB.CategoriesSpecialty;

public class CategoryColor
{
    public int Id { get; set; }
    public string Color { get; set; }
}
