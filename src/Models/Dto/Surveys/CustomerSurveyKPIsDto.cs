namespace Models.Dto.Surveys;

public class CustomerSurveyKPIsDto
{
}
