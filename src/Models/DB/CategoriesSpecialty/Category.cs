namespace Models.DB.CategoriesSpecialty;

public class Category
{
    public int Id { get; set; }
    public string Name { get; set; }
    public List<Specialty> Specialties { get; set; } = [];
}
