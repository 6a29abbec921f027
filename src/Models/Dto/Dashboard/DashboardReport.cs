namespace Models.Dto.Dashboard;

public class DashboardReport
{
    public Guid Id { get; set; }
}
