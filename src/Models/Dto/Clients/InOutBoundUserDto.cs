using Models.Dto.CategoriesSpecialty;

namespace Models.Dto.Clients;

/// <summary>The referring or referred user of a referral, with the category shown beside the name.</summary>
public class InOutBoundUserDto
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public CategoryDto? Category { get; set; }
}
