namespace Models.DB.CategoriesSpecialty;

public class Category
{
    public int Id { get; set; }
}
