/*
 * One answered section of a customer survey, holding its questions, review score, optional
 * feedback and optional answer.
 */
namespace Models.DB.Surveys;

public class CustomerSurveyQuestion
{
    public long Id { get; set; }
    public int SurveyType { get; set; }
    public int Reviews { get; set; }
    public List<string> SurveyQuestions { get; set; } = [];
    public string? Feedback { get; set; }
    public long CustomerSurveyId { get; set; }
    public CustomerSurvey? CustomerSurvey { get; set; }
    public int? Answer { get; set; }
}
