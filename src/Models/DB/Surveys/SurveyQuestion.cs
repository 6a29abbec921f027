namespace Models.DB.Surveys;

public class SurveyQuestion
{
    public long Id { get; set; }
}
