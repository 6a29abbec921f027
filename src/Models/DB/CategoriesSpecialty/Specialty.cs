/*
 * A named specialty belonging to one category, stored with a user id.
 */
namespace Models.DB.CategoriesSpecialty;

public class Specialty
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string UserId { get; set; }
    public int CategoryId { get; set; }
    public Category? Category { get; set; }
}
