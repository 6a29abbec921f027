namespace Models.DB.CategoriesSpecialty;

public class CategoryColor
{
    public int Id { get; set; }
}
