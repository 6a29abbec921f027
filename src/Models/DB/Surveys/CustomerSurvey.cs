namespace Models.DB.Surveys;

public class CustomerSurvey
{
    public long Id { get; set; }
    public List<CustomerSurveyQuestion> CustomerSurveyQuestions { get; set; } = [];
}
