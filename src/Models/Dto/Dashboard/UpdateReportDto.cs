/*
 * The report id and the new title used to rename a report.
 */
namespace Models.Dto.Dashboard;

public class UpdateReportDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
}
