/*
 * A minimal specialty id and optional name, used by ReferralEntityDetails.
 */
namespace Models.Dto.CategoriesSpecialty;

public class SpecialtyReferralDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
