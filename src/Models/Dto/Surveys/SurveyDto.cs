namespace Models.Dto.Surveys;

public class SurveyDto
{
}
