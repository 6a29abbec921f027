namespace Models.Dto.Surveys;

public class SurveyVM
{
}
