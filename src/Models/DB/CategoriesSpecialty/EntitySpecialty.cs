namespace Models.DB.CategoriesSpecialty;

public class EntitySpecialty
{
    public long Id { get; set; }
    public long? UserEntityId { get; set; }
    public int SpecialtyId { get; set; }
    public Specialty? Specialty { get; set; }
}
