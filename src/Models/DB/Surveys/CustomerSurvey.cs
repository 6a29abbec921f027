using Models.DB.Clients;

namespace Models.DB.Surveys;

public class CustomerSurvey
{
    public long Id { get; set; }
    public Guid CustomerId { get; set; }
    public Customer? Customer { get; set; }
    public List<CustomerSurveyQuestion> CustomerSurveyQuestions { get; set; } = [];
}
