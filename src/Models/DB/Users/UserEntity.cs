using Models.DB.CategoriesSpecialty;

namespace Models.DB.Users;

public class UserEntity
{
    public long Id { get; set; }
    public string? UserId { get; set; }
    public string? EntityId { get; set; }
    public User? User { get; set; }
    public User? Entity { get; set; }
    public int CategoryId { get; set; }
    public Category? Category { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
}
