namespace Models.VM;

public class CustomerSurveyVM
{
}
