/*
 * Declares one asynchronous step that writes dashboard reports to a CSV file under a cloud storage
 * path and returns a string.
 */
using Models.Dto.Dashboard;

namespace Data.Services.Contract;

public interface ICsvReportGenerator
{
    Task<string> GenerateAndUploadCsvReport(List<DashboardReport> reports, string cloudStoragePath, List<ReportTypes> reportTypes, string fileName, bool fromUser = false);
}
