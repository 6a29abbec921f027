namespace Models.DB.Surveys;

public class CustomerSurveyQuestion
{
    public long Id { get; set; }
}
