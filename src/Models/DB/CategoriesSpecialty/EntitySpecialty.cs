namespace Models.DB.CategoriesSpecialty;

public class EntitySpecialty
{
    public long Id { get; set; }
}
