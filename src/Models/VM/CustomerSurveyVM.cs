/*
 * Input a customer submits for a survey: the link token, then each section's title and answer
 * pairs, review score and feedback.
 */
using Models.Dto.Surveys;

namespace Models.VM;

public class CustomerSurveyVM
{
    /// <summary>
    /// Token is the string form of the CustomerSurveyTokenVM below.
    /// </summary>
    public string Token { get; set; }
    public List<CustomerSurveyAnswerVM> Surveys { get; set; } = [];
}

public class CustomerSurveyAnswerVM
{
    public List<CustomerSurveyWithTitleDto> Questions { get; set; } = [];
    public int SurveyType { get; set; }
    public int Reviews { get; set; }
    public string? Feedback { get; set; }
}

/// <summary>What a customer's survey link carries, as JSON, encrypted with <c>EncryptionHelper</c>.</summary>
public class CustomerSurveyTokenVM
{
    public Guid CustomerId { get; set; }
    public long UserEntityId { get; set; }
    public Guid TenantId { get; set; }
}
