namespace Models.Dto.Dashboard;

public class UpdateReportDto
{
}
