/*
 * A generated dashboard report row with its title, time, report types as text, URL and owner.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.Dto.Dashboard;

public class DashboardReport
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public DateTime GeneratedAt { get; set; }
    public string ReportTypes { get; set; }
    public string URL { get; set; }
    public Guid UserId { get; set; }
    /// <summary>
    /// NotMapped keeps the KPI object out of the table, so it lives only in memory.
    /// </summary>
    [NotMapped]
    public DashboardKPIsDto DashboardKPIsDto { get; set; }
}
