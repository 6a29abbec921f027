/*
 * One question of a survey template; AnswersJSON holds its answers as optional JSON text.
 */
namespace Models.DB.Surveys;

public class SurveyQuestion
{
    public long Id { get; set; }
    public string Question { get; set; }
    public int QuestionType { get; set; }
    public string? AnswersJSON { get; set; }
    public long SurveyId { get; set; }
    public Survey? Survey { get; set; }
}
