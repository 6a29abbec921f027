/*
 * Input for creating a survey: a title, a type and questions, each with a type and an optional
 * list of answer options.
 */
namespace Models.Dto.Surveys;

public class SurveyDto
{
    public string Title { get; set; }
    public int SurveyType { get; set; }
    public List<SurveyQuestionDto> Questions { get; set; } = [];
}

public class SurveyQuestionDto
{
    public string Question { get; set; }
    public int QuestionType { get; set; }
    public List<string>? AnswerOptions { get; set; }
}
