/*
 * A tenant's survey template with a title, a numeric type and its questions; Updated_at stays null
 * until set.
 */
namespace Models.DB.Surveys;

public class Survey
{
    public long Id { get; set; }
    public string Title { get; set; }
    public int SurveyType { get; set; }
    public Guid TenantId { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
    public DateTime? Updated_at { get; set; }
    public List<SurveyQuestion> Questions { get; set; } = [];
}
