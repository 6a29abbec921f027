namespace Models.DB.Surveys;

public class CustomerSurveyQuestion
{
    public long Id { get; set; }
    public int SurveyType { get; set; }
    public int? Reviews { get; set; }
    public int? Answer { get; set; }
}
