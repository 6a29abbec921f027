/*
 * Shapes a customer's survey responses for display: the customer, provider and creation time, then
 * each survey section with its title and answer pairs, review score and feedback.
 */
using System.Text.Json.Serialization;

namespace Models.Dto.Surveys;

public class CustomerSurveyDto
{
    public long Id { get; set; }
    public string? CustomerEmail { get; set; }
    public string? CustomerName { get; set; }
    public string? Provider { get; set; }
    /// <summary>
    /// Created_at is a preformatted string here, unlike the DateTime on the entity.
    /// </summary>
    public string? Created_at { get; set; }
    public List<CustomerSurveyAnswersDto> Surveys { get; set; } = [];
}

public class CustomerSurveyAnswersDto
{
    public long Id { get; set; }
    public List<CustomerSurveyWithTitleDto> Questions { get; set; } = [];
    public int SurveyType { get; set; }
    public int Reviews { get; set; }
    public string? Feedback { get; set; }
}

/// <summary>One answered question, stored as the JSON <c>{"title": ..., "quesAns": ...}</c>.</summary>
public class CustomerSurveyWithTitleDto
{
    /// <summary>
    /// The attributes fix the JSON names to "title" and "quesAns", whatever naming policy the
    /// serializer uses.
    /// </summary>
    [JsonPropertyName("title")]
    public string? Title { get; set; }
    [JsonPropertyName("quesAns")]
    public string? QuesAns { get; set; }
}
