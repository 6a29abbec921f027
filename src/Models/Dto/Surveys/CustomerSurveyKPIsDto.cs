/*
 * Review counts: the total, positive and negative counts for the RMT and ESP surveys, and one
 * count for each star level from five down to one.
 */
namespace Models.Dto.Surveys;

public class CustomerSurveyKPIsDto
{
    public int TotalReviews { get; set; }
    public int PositiveRMTReviews { get; set; }
    public int PositiveESPReviews { get; set; }
    public int NegativeRMTReviews { get; set; }
    public int NegativeESPReviews { get; set; }
    public int FiveStarReviews { get; set; }
    public int FourStarReviews { get; set; }
    public int ThreeStarReviews { get; set; }
    public int TwoStarReviews { get; set; }
    public int OneStarReviews { get; set; }
}
