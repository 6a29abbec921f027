/*
 * Keeps database records of each user's generated dashboard reports and manages them. It adds a
 * record, lists a user's records in pages with an optional search, renames a report together with
 * its stored PDF and CSV objects, deletes a record, and emails the user that a report is ready.
 * Listing, renaming and deleting look up only rows whose UserId matches the caller's id. The
 * stored object names come from the report title plus ".pdf" or ".csv". Most methods turn failures
 * into ResponseModel values with status codes instead of throwing.
 */
using Data.Services.Contract;
using Database;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB;
using Models.Dto.Dashboard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    public class DashboardReportService : IDashboardReportService
    {
        private ApplicationDbContext _context;
        private IGoogleCloudStorageService _objectStorageService;
        private IEmailService _emailServices;

        public DashboardReportService(ApplicationDbContext _context, IEmailService _emailServices, IGoogleCloudStorageService _objectStorageService)
        {
            this._context = _context;
            this._objectStorageService = _objectStorageService;
            this._emailServices = _emailServices;
        }

        /// <summary>
        /// Saves one row with a fresh id. The report types are saved as their enum names joined by
        /// commas, which is the text the type filter in GetAllReports searches. Returns true when
        /// at least one row was written. Exceptions are not caught here.
        /// </summary>
        public async Task<bool> AddDashboardReportRecord(string filePath, List<Models.Dto.Dashboard.ReportTypes> reportTypes, DateTime generatedAt, string title, Guid userId)
        {
            _context.DashboardReports.Add(new DashboardReport() { GeneratedAt = generatedAt, Id = Guid.NewGuid(), ReportTypes = string.Join(",", reportTypes.Select(r => r.ToString())), Title = title, URL = filePath, UserId = userId });
            return await _context.SaveChangesAsync() > 0;
        }

        public async Task<ResponseModel> GetAllReports(Guid userId, int pageNo = 0, int pageSize = 10, int filterBy = 0, string searchTerm = "")
        {
            try
            {
                // pageNo is zero-based, so pageNo 2 with pageSize 10 skips 20 rows and returns
                // rows 21 to 30.
                var skip = pageNo * pageSize;
                var totalQuery = _context.DashboardReports.Where(x => x.UserId == userId).AsQueryable();
                // Filtering applies only when both a search term and a filter code are given. Code
                // 1 matches inside the title, code 2 matches inside the comma-joined report types,
                // and any other code leaves the query unfiltered.
                if(!string.IsNullOrEmpty(searchTerm) && filterBy != 0)
                {
                    switch (filterBy)
                    {
                        case 1: 
                            totalQuery = totalQuery.Where(q => q.Title.Contains(searchTerm));
                            break;
                        case 2:
                            totalQuery = totalQuery.Where(q => q.ReportTypes.Contains(searchTerm));
                            break;
                    }
                }
                // Sorting comes before Skip and Take, so pages follow generation time with the
                // newest first.
                var dashboardReportResult = totalQuery.OrderByDescending(q => q.GeneratedAt).Skip(skip).Take(pageSize);
                // The date becomes the full month name, the day without a leading zero, and the
                // four-digit year.
                var dashboardReports = await dashboardReportResult.Select(q => new { q.Id, q.Title, q.ReportTypes, GeneratedAt = q.GeneratedAt.ToString("MMMM d, yyyy"), q.URL }).ToListAsync();


                // Counts the filtered query without paging. With 25 matches, pageNo 2 and pageSize
                // 10, hasNextPage is 25 > 30, which is false, and totalPages is ceil(2.5) = 3.
                var totalCount = totalQuery.Count();
                var hasNextPage = totalCount > skip + pageSize;
                var hasPreviousPage = pageNo > 0;
                var totalPages = (int)Math.Ceiling((double)totalCount / pageSize);
                return new ResponseModel { Data = new { hasNextPage = hasNextPage, hasPreviousPage = hasPreviousPage, pageNo = pageNo, totalCount = totalCount, totalPages = totalPages, pageSize = pageSize, Reports = dashboardReports }, StatusCode = 200, Title = "Success" };
            }
            catch (Exception ex)
            {
                // Any failure in the query or the count gives a 500 response with no data.
                return new ResponseModel { Data = null, StatusCode = 500, Title = "Some Error Occured!" };
            }
        }

        public async Task<bool> SendReportGenerationEmail(Guid userId, string baseFileName, List<string> reportTypes, string generatedAt)
        {
            try
            {
                // Users are found by the string form of the id. If no user is found, reading Email
                // throws, and the catch returns false.
                var user = await _context.Users.FindAsync(userId.ToString());
                // The template has {{...}} placeholders, and Parameters supplies a value under
                // each matching key. The name is trimmed so that a missing first or last name
                // leaves no stray space.
                await _emailServices.Send(new Models.Dto.EmailTemplateData
                {
                    ReceiverEmail = user.Email,
                    Subject = "Your dashboard report is ready",
                    PlanHtml = "<p>Hello {{Name}},</p><p>Your report <b>{{FileName}}</b> ({{ReportTypes}}) was generated on {{GeneratedAt}}.</p>",
                    Parameters = new Dictionary<string, string> { ["Name"] = $"{user.FirstName} {user.LastName}".Trim(), ["FileName"] = baseFileName, ["ReportTypes"] = string.Join(", ", reportTypes), ["GeneratedAt"] = generatedAt }
                });
                return true;
            }
            catch (Exception ex)
            {
                // A failure to send is reported only as false, with no detail.
                return false;
            }
        }

        public async Task<ResponseModel> UpdateReportName(UpdateReportDto updateReportDto, Guid userId)
        {
            try
            {
                // The report must belong to the caller, so another user's id gives the same 404 as
                // an unknown one.
                var report = await _context.DashboardReports.Where(x => x.UserId == userId).FirstOrDefaultAsync(r => r.Id == updateReportDto.Id);
                if(report == null)
                {
                    return new ResponseModel { Title = "No report found against given Id", StatusCode = 404, Data = null };
                }
                // The title becomes part of the stored object names below, so an empty title or
                // one with a slash or backslash is refused.
                if (string.IsNullOrEmpty(updateReportDto.Title) || updateReportDto.Title.IndexOfAny(new[] { '/', '\\' }) >= 0)
                {
                    return new ResponseModel { Title = "Report name must be given and must not contain '/' or '\\'.", StatusCode = 400, Data = null };
                }
                // This check looks at every stored report, whatever its user. It also matches the
                // report's own current title, so renaming a report to its existing name returns
                // 409.
                var anyReport = await _context.DashboardReports.Where(r => r.Title == updateReportDto.Title).FirstOrDefaultAsync();
                if(anyReport != null)
                {
                    return new ResponseModel { Title = "This name is already being used by another report! Please choose a different name.", StatusCode = 409, Data = null };
                }
                // Objects are named title plus extension, so renaming "Q1" to "Q2" moves "Q1.pdf"
                // to "Q2.pdf" and "Q1.csv" to "Q2.csv". The results are dynamic and are read
                // through StatusCode.
                dynamic pdfRename = await _objectStorageService.RenameObject("", report.Title + ".pdf", updateReportDto.Title+".pdf", true);
                dynamic csvRename = await _objectStorageService.RenameObject("", report.Title + ".csv", updateReportDto.Title + ".csv", true);
                // A null result or a status other than 200 counts as failure. In that case a PDF
                // rename that succeeded is moved back to the old name before the method returns
                // 500.
                if(pdfRename?.StatusCode != 200 || csvRename?.StatusCode != 200)
                {
                    if (pdfRename?.StatusCode == 200) await _objectStorageService.RenameObject("", updateReportDto.Title + ".pdf", report.Title + ".pdf", true);
                    return new ResponseModel { Title = "Some Error Occured! please try again later!", StatusCode = 500, Data = null };
                }
                var pdfUrl = "";
                // The dynamic results are cast to string-keyed dictionaries. A missing or
                // non-string Url leaves an empty string.
                var pdfResult = (IDictionary<string, object>)pdfRename;
                if (pdfResult.ContainsKey("Url"))
                {
                    pdfUrl = pdfResult["Url"] as string ?? "";
                }
                var csvUrl = "";
                var csvResult = (IDictionary<string, object>)csvRename;
                if (csvResult.ContainsKey("Url"))
                {
                    csvUrl = csvResult["Url"] as string ?? "";
                }
                // The stored URL is the CSV link, then a comma, then the PDF link. It is saved
                // together with the new title.
                report.Title = updateReportDto.Title;
                report.URL = csvUrl +","+ pdfUrl;
                await _context.SaveChangesAsync();
                var res = new
                {
                    Id = report.Id,
                    Title = report.Title,
                    ReportTypes = report.ReportTypes,
                    GeneratedAt = report.GeneratedAt.ToString("MMMM d, yyyy"),
                    URL = report.URL
                };
                return new ResponseModel { Data = res, Title = "Report Name updated Successfully!", StatusCode = 200 };
            }
            catch (Exception ex)
            {
                return new ResponseModel { StatusCode = 500, Title = "Some Error Occured! Please try in a while!" };
            }
        }

        public async Task<ResponseModel> DeleteReport(Guid id, Guid userId)
        {
            try
            {
                // ExecuteDeleteAsync removes the matching rows directly in the database and
                // returns how many it removed. Both the id and the user id must match, so asking
                // to delete another user's report gives 404.
                var deletedCount = await _context.DashboardReports.Where(r => r.Id == id && r.UserId == userId).ExecuteDeleteAsync();
                if(deletedCount == 0)
                {
                    return new ResponseModel { Title = "No report found against given Id to delete", StatusCode = 404, Data = null };
                }
                await _context.SaveChangesAsync();
                return new ResponseModel { Data = $"{deletedCount} report deleted with Id {id}", Title = "Report deleted Successfully!", StatusCode = 200 };
            }
            catch (Exception ex)
            {
                return new ResponseModel { StatusCode = 500, Title = "Some Error Occured! Please try in a while!" };
            }
        }
    }
}
