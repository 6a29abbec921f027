/*
 * A stored survey as returned to clients, with ids, timestamps and questions whose answer options
 * come as a list rather than as JSON text.
 */
namespace Models.Dto.Surveys;

public class SurveyVM
{
    public long Id { get; set; }
    public string? Title { get; set; }
    public int SurveyType { get; set; }
    public DateTime Created_at { get; set; }
    public DateTime? Updated_at { get; set; }
    public List<SurveyQuestionVM> Questions { get; set; } = [];
}

public class SurveyQuestionVM
{
    public long Id { get; set; }
    public string Question { get; set; }
    public int QuestionType { get; set; }
    public List<string>? AnswerOptions { get; set; }
}
