/*
 * Data for one email: receiver, subject, optional HTML or a named template, and string parameters
 * that start empty.
 */
namespace Models.Dto;

public class EmailTemplateData
{
    public string ReceiverEmail { get; set; }
    public string Subject { get; set; }
    public string? PlanHtml { get; set; }
    public string? ServerPath { get; set; }
    public string? EmailTemplateName { get; set; }
    public Dictionary<string, string> Parameters { get; set; } = new();
}
