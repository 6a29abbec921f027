namespace Models.Dto.Surveys;

public class CustomerSurveyDto
{
}
