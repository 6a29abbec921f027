/*
 * Declares dashboard report records keyed by a Guid user id: a paged and filtered listing that
 * defaults to page 0 of ten, renaming, deleting, recording a generated file with its report types,
 * and emailing about it.
 */
using Models;
using Models.Dto.Dashboard;

namespace Data.Services.Contract;

public interface IDashboardReportService
{
    Task<ResponseModel> GetAllReports(Guid userId, int pageNo = 0, int pageSize = 10, int filterBy = 0, string searchTerm = "");
    Task<ResponseModel> UpdateReportName(UpdateReportDto updateReportDto, Guid userId);
    Task<ResponseModel> DeleteReport(Guid id, Guid userId);
    Task<bool> AddDashboardReportRecord(string filePath, List<ReportTypes> reportTypes, DateTime generatedAt, string title, Guid userId);
    Task<bool> SendReportGenerationEmail(Guid userId, string baseFileName, List<string> reportTypes, string generatedAt);
}
