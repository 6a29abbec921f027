/*
 * Declares building dashboard reports into a PDF under a cloud path and returning a string.
 */
using Models.Dto.Dashboard;

namespace Data.Services.Contract;

public interface IPdfReportGenerator
{
    Task<string> GenerateAndUploadPdfReport(List<DashboardReport> reports, string cloudStoragePath, List<ReportTypes> reportTypes, string fileName, string userId);
}
