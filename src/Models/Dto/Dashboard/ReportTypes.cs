namespace Models.Dto.Dashboard;

public enum ReportTypes
{
}
