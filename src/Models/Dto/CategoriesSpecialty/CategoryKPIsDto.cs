/*
 * Names of the top category by referral and within the network.
 */
namespace Models.Dto.CategoriesSpecialty;

public class CategoryKPIsDto
{
    public string TopCategoryByReferral { get; set; }
    public string TopCategoryInNetwork { get; set; }
}
