namespace Models.DB.Surveys;

public class Survey
{
    public long Id { get; set; }
}
