/*
 * Builds a PDF summary of dashboard KPI reports for one user, uploads it to cloud object storage
 * and returns the stored object's URL. The public method reads the user's name from the database
 * for the greeting. For each report it writes a title, a date and one table of gray stat cards per
 * requested report type into a uniquely named temp file. Each card comes from AddAnalysisPair,
 * which uses a smaller value font when the value is "N/A". Once the PDF is closed, the file is
 * read back into memory, wrapped as a form upload and sent to the storage service, and the temp
 * file is deleted whether or not those steps succeed.
 */
using Data.Services.Contract;
using iText.Kernel.Colors;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using VerticalAlignment = iText.Layout.Properties.VerticalAlignment;
using Color = iText.Kernel.Colors.Color;

using Database;

using Microsoft.EntityFrameworkCore;
using System.Diagnostics;
using Models.Dto.Dashboard;
using Models.Dto.Clients;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Keeps no per-call state beyond the two injected services, so each call builds its own
    /// document and temp file.
    /// </summary>
    public class PdfReportGenerator : IPdfReportGenerator
    {
        /// <summary>
        /// Storage service that receives the finished PDF; its CreateObject result supplies the URL
        /// this class returns.
        /// </summary>
        private IGoogleCloudStorageService _objectStorageService;
        /// <summary>
        /// Database context used only to read the requesting user's first and last name for the
        /// greeting line.
        /// </summary>
        private ApplicationDbContext _context;

        /// <summary>
        /// The second parameter has the same name as the field, so the field must be assigned
        /// through this._context; a bare _context = _context would assign the parameter to itself
        /// and leave the field null.
        /// </summary>
        public PdfReportGenerator(IGoogleCloudStorageService objectStorageService, ApplicationDbContext _context)
        {
            _objectStorageService = objectStorageService;
            this._context = _context;
                
        }

        /// <summary>
        /// Returns the "Url" entry of the storage result, or an empty string when that entry is
        /// absent or is not a string; exceptions from the lookup, rendering or upload reach the
        /// caller. Sections appear for each report in the fixed order coded below, whatever the
        /// order of reportTypes, and a duplicate entry there adds nothing. With an empty reports
        /// list the PDF holds only the greeting.
        /// </summary>
        public async
        Task<string?>
        GenerateAndUploadPdfReport(List<DashboardReport> reports, string cloudStoragePath, List<ReportTypes> reportTypes, string fileName, string userId)
        {
            // Covers the user lookup as well as rendering and upload; nothing in this method
            // swallows an exception.
            try
            {
                string userName = "";
                // FirstOrDefaultAsync yields null when no user matches userId. The next line still
                // works because ?. gives null and string concatenation treats null as empty, so an
                // unknown user gives the name " ".
                var user = await _context.Users.Where(u => u.Id == userId).FirstOrDefaultAsync();
                userName = user?.FirstName + " " + user?.LastName;

                string tempPath = Path.GetTempPath();
                // A new GUID per call keeps concurrent calls from writing to the same temp file;
                // the caller's fileName is used only as the upload name, never on disk.
                string filePath = Path.Combine(tempPath, $"Report_{Guid.NewGuid()}.pdf");

                // Stays empty unless the upload result carries a "Url" entry.
                string? url = "";

                // The finally below deletes the temp file whether rendering, reading back or
                // uploading fails.
                try
                {
                    // These three using blocks must close before the file is reopened below.
                    // Disposing the Document closes the PdfDocument and the writer, which finishes
                    // the PDF on disk; reading it any earlier would return an incomplete file.
                    using (var writer = new PdfWriter(filePath))
                    using (var pdf = new PdfDocument(writer))
                    using (var document = new iText.Layout.Document(pdf))
                    {
                        // Margins are in PDF points, so 40 is about 0.56 inch on each side.
                        document.SetMargins(40, 40, 40, 40); // Adjust margins
                                                             // Title Section
                        document.Add(
                            new Paragraph("Good Morning, " + userName)
                            .SetFontSize(20)
                            .SimulateBold()
                            .SetMarginBottom(25)
                            .SetTextAlignment(TextAlignment.LEFT)
                        );

                        // Each report gets its own title and date, followed by every section whose
                        // type is in reportTypes, so the same set of sections repeats for every
                        // report. An empty reportTypes list leaves only the title and date for
                        // each report.
                        foreach (DashboardReport report in reports)
                        {
                            // A null Title prints as "Title: " because interpolation renders null
                            // as empty.
                            document.Add(new Paragraph($"Title: {report.Title}")
                                 .SetFontSize(14)
                                 .SimulateBold()
                                 .SetMarginBottom(5)
                                 .SetTextAlignment(TextAlignment.LEFT)
                                );


                            // ToShortDateString drops the time and uses the current culture's
                            // short date pattern, so the printed format depends on the server's
                            // culture.
                            document.Add(new Paragraph($"Generated At: {report.GeneratedAt.ToShortDateString()}")
                                 .SetFontSize(14)
                                .SimulateBold()
                                 .SetMarginBottom(25)
                                 .SetTextAlignment(TextAlignment.LEFT)
                                );

                            // Nine cards go into five equal-width columns, and iText fills cells
                            // row by row, so this section renders as a row of five followed by a
                            // row of four.
                            if (reportTypes.Contains(ReportTypes.CustomerProfile))
                            {
                                document.Add(new Paragraph("Customer Profiles")
                                    .SetFontSize(16)
                                    .SimulateBold()
                                    .SetMarginBottom(25)
                                    .SetTextAlignment(TextAlignment.LEFT)
                                );


                                // Next, generate the stat card table
                                Table statCardTable = new Table(new float[] { 1, 1, 1, 1, 1 })
                                    .SetWidth(UnitValue.CreatePercentValue(100))
                                    .SetMarginBottom(30);

                                // When DashboardKPIsDto or CustomerKPIsDto is null, the ?. chain
                                // yields null and ?? turns it into an empty value. Otherwise N0
                                // adds group separators and no decimals, so 12345 becomes "12,345"
                                // under a culture that groups with commas.
                                AddAnalysisPair(statCardTable,
                                   "Total Active Customer Profiles",
                                    report.DashboardKPIsDto?.CustomerKPIsDto?.ActiveCustomers.ToString("N0") ?? ""
                                );

                                AddAnalysisPair(statCardTable,
                                    "Satisfied Customers",
                                      report.DashboardKPIsDto?.CustomerKPIsDto?.SatisfiedCustomers.ToString("N0") ?? ""
                                );

                                AddAnalysisPair(statCardTable,
                                    "Avg. Customer Satisfaction with Referral Process",
                                      report.DashboardKPIsDto?.CustomerKPIsDto?.AvgCustomerSatisfication.ToString("N0") ?? ""
                                );

                                // These percentage cards append "%" with no ?? fallback, so a
                                // missing DTO shows a bare "%". N0 rounds a fractional value
                                // before the sign is added, so 82.6 shows as "83%".
                                AddAnalysisPair(statCardTable,
                                    "Likelihood to Recommend Referral Service",
                                     report.DashboardKPIsDto?.CustomerKPIsDto?.LikelihoodRecommendReferral.ToString("N0") + "%"
                                );

                                AddAnalysisPair(statCardTable,
                                    "Provider Service Satisfaction",
                                    report.DashboardKPIsDto?.CustomerKPIsDto?.ProviderServiceSatisfication.ToString("N0") + "%"
                                );

                                AddAnalysisPair(statCardTable,
                                    "Likelihood to Return to Provider",
                                   report.DashboardKPIsDto?.CustomerKPIsDto?.LikelihoodReturnProvider.ToString("N0") + "%"
                                );


                                // IsNullOrEmpty catches both a missing DTO and empty text, and
                                // either case passes the exact string "N/A", which AddAnalysisPair
                                // renders with a smaller value font. The ?? "" on the true branch
                                // only satisfies the nullable type, because that branch runs only
                                // when the text is non-empty.
                                AddAnalysisPair(statCardTable,
                                    "Lead Source Breakdown",
                                   !string.IsNullOrEmpty(report.DashboardKPIsDto?.CustomerKPIsDto?.LeadSourceBreakdown.ToString())
                                     ? report.DashboardKPIsDto?.CustomerKPIsDto?.LeadSourceBreakdown.ToString() ?? ""
                                     : "N/A"
                                );

                                // Same "N/A" fallback as the lead source card, applied to the
                                // contact method text.
                                AddAnalysisPair(statCardTable,
                                    "Preferred Contact Method Distribution",
                                    !string.IsNullOrEmpty(report.DashboardKPIsDto?.CustomerKPIsDto?.PreferredContactMethod.ToString())
                                      ? report.DashboardKPIsDto?.CustomerKPIsDto?.PreferredContactMethod.ToString() ?? ""
                                      : "N/A"
                                );

                                // Same "N/A" fallback again, applied to the language preference
                                // text.
                                AddAnalysisPair(statCardTable,
                                    "Language Preference Distribution",
                                   !string.IsNullOrEmpty(report.DashboardKPIsDto?.CustomerKPIsDto?.LanguagePreference.ToString())
                                      ? report.DashboardKPIsDto?.CustomerKPIsDto?.LanguagePreference.ToString() ?? ""
                                      : "N/A"
                                );

                                // Add stat card table to the document
                                document.Add(statCardTable);
                            }


                            // Five cards in five columns fill exactly one row. Of all the
                            // sections, only this table also sets 5 points of table padding.
                            if (reportTypes.Contains(ReportTypes.InboundReferral))
                            {
                                document.Add(new Paragraph($"Inbound Referrals")
                                   .SetFontSize(16)
                                   .SimulateBold()
                                   .SetMarginBottom(35)
                                   .SetTextAlignment(TextAlignment.LEFT)
                               );

                                // Next, generate the stat card table
                                Table statCardTable = new Table(new float[] { 1, 1, 1, 1, 1 })
                                    .SetWidth(UnitValue.CreatePercentValue(100))
                                    .SetMarginBottom(30)
                                    .SetPadding(5);

                                // A missing DTO gives an empty card value, as in the customer
                                // section.
                                AddAnalysisPair(statCardTable,
                                    "Total Inbound Referrals",
                                     report.DashboardKPIsDto?.ReferralInboundKPIsDto?.TotalCount.ToString("N0") ?? ""
                                );

                                AddAnalysisPair(statCardTable,
                                    "Pending Inbound Referrals",
                                        report.DashboardKPIsDto?.ReferralInboundKPIsDto?.PendingReferrals.ToString("N0") ?? ""
                                );

                                // A missing DTO leaves a bare "%" because this card has no ??
                                // fallback.
                                AddAnalysisPair(statCardTable,
                                    "Provider Acceptance Rate",
                                         report.DashboardKPIsDto?.ReferralInboundKPIsDto?.AcceptanceRate.ToString("N0") + "%"
                                );

                                AddAnalysisPair(statCardTable,
                                    "Escalated Referrals",
                                      report.DashboardKPIsDto?.ReferralInboundKPIsDto?.EscalatedReferrals.ToString("N0") ?? ""
                                );

                                // Builds "rate% & count", so 75 and 12 give "75% & 12"; with a
                                // missing DTO both numbers are empty and the card shows "% & ".
                                AddAnalysisPair(statCardTable,
                                    "Referral Completion Rate and Count",
                                     report.DashboardKPIsDto?.ReferralInboundKPIsDto?.ServiceCompletedPercentage.ToString("N0") + "% & " + report.DashboardKPIsDto?.ReferralInboundKPIsDto?.ServiceCompleted.ToString("N0")
                                );

                                // Add stat card table to the document
                                document.Add(statCardTable);

                            }

                            // Seven cards across four columns render as a row of four followed by
                            // a row of three.
                            if (reportTypes.Contains(ReportTypes.OutboundReferral))
                            {
                                document.Add(new Paragraph($"Outbound Referrals")
                                  .SetFontSize(16)
                                  .SimulateBold()
                                  .SetMarginBottom(25)
                                  .SetTextAlignment(TextAlignment.LEFT)
                              );

                                // Next, generate the stat card table
                                Table statCardTable = new Table(new float[] { 1, 1, 1, 1 })
                                    .SetWidth(UnitValue.CreatePercentValue(100))
                                    .SetMarginBottom(30);

                                // A missing outbound DTO gives empty values on the count cards and
                                // a bare "%" on the rate cards.
                                AddAnalysisPair(statCardTable,
                                    "Total Outbound Referrals",
                                     report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.TotalCount.ToString("N0") ?? ""
                                );

                                AddAnalysisPair(statCardTable,
                                    "Pending Outbound Referrals",
                                        report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.PendingReferrals.ToString("N0") ?? ""
                                );


                                AddAnalysisPair(statCardTable,
                                     "Pending Connection",
                                     report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.PendingConnection.ToString("N0") ?? ""
                                );

                                // Same "rate% & count" layout as the inbound section, but the
                                // count comes from ServiceCompletedCount.
                                AddAnalysisPair(statCardTable,
                                    "Referral Completion Rate and Count",
                                     report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.ServiceCompletedPercentage.ToString("N0") + "% & " + report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.ServiceCompletedCount.ToString("N0")
                                );

                                AddAnalysisPair(statCardTable,
                                   "Late Acceptance",
                                     report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.LateAcceptance.ToString("N0") ?? ""
                               );

                                AddAnalysisPair(statCardTable,
                                    "Provider Acceptance Rate",
                                         report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.AcceptanceRate.ToString("N0") + "%"
                                );

                                AddAnalysisPair(statCardTable,
                                    "Escalated Referrals",
                                      report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.EscalatedReferrals.ToString("N0") ?? ""
                                );

                                // Add stat card table to the document
                                document.Add(statCardTable);

                            }

                            // Two text cards in two columns. The ?. before ToString also covers a
                            // null category value, so either a missing DTO or a missing category
                            // shows "N/A".
                            if (reportTypes.Contains(ReportTypes.MyNetworkServiceCategory))
                            {
                                document.Add(new Paragraph($"My Network - Service Categories")
                                   .SetFontSize(16)
                                   .SimulateBold()
                                   .SetMarginBottom(25)
                                   .SetTextAlignment(TextAlignment.LEFT)
                               );

                                // Next, generate the stat card table
                                Table statCardTable = new Table(new float[] { 1, 1 })
                                    .SetWidth(UnitValue.CreatePercentValue(100))
                                    .SetMarginBottom(30);

                                AddAnalysisPair(statCardTable,
                                    "Top Category by Referral Volume",
                                     !string.IsNullOrEmpty(report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryByReferral?.ToString())
                                      ? report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryByReferral?.ToString() ?? ""
                                      : "N/A"
                                );

                                AddAnalysisPair(statCardTable,
                                  "Top Category in Network",
                                      !string.IsNullOrEmpty(report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryInNetwork?.ToString())
                                      ? report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryInNetwork?.ToString() ?? ""
                                      : "N/A"
                              );

                                // Add stat card table to the document
                                document.Add(statCardTable);
                            }

                            // Two cards in two columns: the top location text and a cities/states
                            // pair.
                            if (reportTypes.Contains(ReportTypes.Locations))
                            {
                                document.Add(new Paragraph($"My Network - Service Locations")
                                    .SetFontSize(16)
                                    .SimulateBold()
                                    .SetMarginBottom(25)
                                    .SetTextAlignment(TextAlignment.LEFT)
                                );

                                // Next, generate the stat card table
                                Table statCardTable = new Table(new float[] { 1, 1 })
                                    .SetWidth(UnitValue.CreatePercentValue(100))
                                    .SetMarginBottom(30);

                                // A missing DTO or a missing location falls back to "N/A".
                                AddAnalysisPair(statCardTable,
                                    "Top Location by Referral Volume",
                                     !string.IsNullOrEmpty(report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TopLocation?.ToString())
                                      ? report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TopLocation?.ToString() ?? ""
                                      : "N/A"
                                );

                                // Joins the two counts with a slash, so 40 cities and 3 states
                                // give "40/3"; a missing DTO leaves just "/".
                                AddAnalysisPair(statCardTable,
                                  "Total Cities/States in Network",
                                      report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TotalCities.ToString("N0") + "/" + report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TotalStates.ToString("N0")
                              );

                                // Add stat card table to the document
                                document.Add(statCardTable);
                            }


                            // Five cards fill one row of five columns and are read from
                            // EntityMapKPIsVM.
                            if (reportTypes.Contains(ReportTypes.Network))
                            {

                                document.Add(new Paragraph($"Network Management - Network")
                                  .SetFontSize(16)
                                  .SimulateBold()
                                  .SetMarginBottom(25)
                                  .SetTextAlignment(TextAlignment.LEFT)
                               );

                                // Next, generate the stat card table
                                Table statCardTable = new Table(new float[] { 1, 1, 1, 1, 1 })
                                    .SetWidth(UnitValue.CreatePercentValue(100))
                                    .SetMarginBottom(30);


                                // A missing EntityMapKPIsVM gives empty values on each of these
                                // cards.
                                AddAnalysisPair(statCardTable,
                                    "Total Active Entities",
                                     report.DashboardKPIsDto?.EntityMapKPIsVM?.ActiveEntities.ToString("N0") ?? ""
                                );

                                AddAnalysisPair(statCardTable,
                                 "Total Active Providers",
                                     report.DashboardKPIsDto?.EntityMapKPIsVM?.ActiveProviders.ToString("N0") ?? ""
                             );

                                AddAnalysisPair(statCardTable,
                                  "Total States",
                                      report.DashboardKPIsDto?.EntityMapKPIsVM?.TotalStates.ToString("N0") ?? ""
                              );

                                AddAnalysisPair(statCardTable,
                                    "Total Counties",
                                     report.DashboardKPIsDto?.EntityMapKPIsVM?.TotalCounties.ToString("N0") ?? ""
                                );

                                AddAnalysisPair(statCardTable,
                                    "Total Cities",
                                     report.DashboardKPIsDto?.EntityMapKPIsVM?.TotalCities.ToString("N0") ?? ""
                                );

                                // Add stat card table to the document
                                document.Add(statCardTable);
                            }

                            // Three cards fill one row of three columns, read from EntityKPIsDto.
                            if (reportTypes.Contains(ReportTypes.Entities))
                            {
                                document.Add(new Paragraph($"Entities")
                                    .SetFontSize(16)
                                    .SimulateBold()
                                    .SetMarginBottom(25)
                                    .SetTextAlignment(TextAlignment.LEFT)
                              );


                                // Next, generate the stat card table
                                Table statCardTable = new Table(new float[] { 1, 1, 1 })
                                    .SetWidth(UnitValue.CreatePercentValue(100))
                                    .SetMarginBottom(30);


                                AddAnalysisPair(statCardTable,
                                    "Total Active Entities",
                                     report.DashboardKPIsDto?.EntityKPIsDto?.ActiveCount.ToString("N0") ?? ""
                                );

                                AddAnalysisPair(statCardTable,
                                  "Total Inactive Entities",
                                      report.DashboardKPIsDto?.EntityKPIsDto?.InActiveCount.ToString("N0") ?? ""
                              );

                                AddAnalysisPair(statCardTable,
                                 "Total Pending Entities",
                                     report.DashboardKPIsDto?.EntityKPIsDto?.PendingCount.ToString("N0") ?? ""
                             );

                                // Add stat card table to the document
                                document.Add(statCardTable);
                            }

                            // Three cards fill one row of three columns, read from SPKPIsDto.
                            if (reportTypes.Contains(ReportTypes.ServiceProvider))
                            {
                                document.Add(new Paragraph($"Service Provider")
                                    .SetFontSize(16)
                                    .SimulateBold()
                                    .SetMarginBottom(25)
                                    .SetTextAlignment(TextAlignment.LEFT)
                              );

                                // Next, generate the stat card table
                                Table statCardTable = new Table(new float[] { 1, 1, 1 })
                                    .SetWidth(UnitValue.CreatePercentValue(100))
                                    .SetMarginBottom(30);


                                AddAnalysisPair(statCardTable,
                                  "Total Active Service Providers",
                                   report.DashboardKPIsDto?.SPKPIsDto?.ActiveCount.ToString("N0") ?? ""
                                  );

                                AddAnalysisPair(statCardTable,
                                    "Total Inactive Service Providers",
                                        report.DashboardKPIsDto?.SPKPIsDto?.InActiveCount.ToString("N0") ?? ""
                                );

                                AddAnalysisPair(statCardTable,
                                    "Total Pending Service Provider",
                                        report.DashboardKPIsDto?.SPKPIsDto?.PendingCount.ToString("N0") ?? ""
                                );
                                // The table is added inside its own if, like every other section,
                                // so a type that was not requested leaves no empty table.
                                document.Add(statCardTable);
                            }
                        }
                    }
                    using FileStream fileStream = new FileStream(filePath, FileMode.Open);
                    // Reads the finished PDF into a byte array sized to the file. fileStream and
                    // memoryStream are using declarations scoped to the try block, so they are
                    // disposed before the finally deletes the file.
                    byte[] data = new byte[fileStream.Length];
                    await fileStream.ReadAsync(data, 0, (int)fileStream.Length);

                    using MemoryStream memoryStream = new MemoryStream(data);

                    // Wraps the in-memory bytes as an IFormFile named "file" with the caller's
                    // fileName and a PDF content type, so the storage service receives it like an
                    // uploaded form file. Offset 0 and the full length expose the whole buffer.
                    var formFile = new FormFile(memoryStream, 0, memoryStream.Length, "file", fileName)
                    {
                        Headers = new HeaderDictionary(),
                        ContentType = "application/pdf"
                    };

                    // The upload runs while memoryStream is still open, which matters because the
                    // FormFile reads from that stream.
                    IDictionary<string, object> upload = await _objectStorageService.CreateObject(
                        cloudStoragePath,
                        formFile,
                        fileName,
                        true
                    );

                    // Checking the key first avoids a KeyNotFoundException, and the as cast turns
                    // a non-string value into null, which ?? then replaces with "".
                    if (upload.ContainsKey("Url"))
                    {
                        url = upload["Url"] as string ?? "";
                    }
                }finally
                {
                    // clean up
                    if (File.Exists(filePath)) File.Delete(filePath);
                }

                // Reached only after the finally has removed the temp file.
                return url;
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, which throw ex would reset.
                throw;
            }
        }




        /// <summary>
        /// Builds a rounded, borderless card filled with the given color, with the value in white
        /// bold at topFontSize (default 28) above the title in white at bottomFontSize (default 8),
        /// centered both ways. Unlike AddAnalysisPair, it returns the cell for the caller to place.
        /// </summary>
        private iText.Layout.Element.Cell CreateStatusCell(string title, string value, iText.Kernel.Colors.Color color, int topFontSize = 28, int bottomFontSize = 8)
        {
            return new iText.Layout.Element.Cell()
                        .SetBackgroundColor(color)
                        .SetPadding(15)
                        .SetMargin(5)
                        .SetBorder(iText.Layout.Borders.Border.NO_BORDER)
                        .SetBorderRadius(new iText.Layout.Properties.BorderRadius(10))
                        .SetTextAlignment(TextAlignment.CENTER)
                        .SetVerticalAlignment(VerticalAlignment.MIDDLE)
                        .Add(new Paragraph(value)
                            .SetFontColor(iText.Kernel.Colors.ColorConstants.WHITE)
                            .SetFontSize(topFontSize).SimulateBold())
                        .Add(new Paragraph(title)
                            .SetFontColor(iText.Kernel.Colors.ColorConstants.WHITE)
                            .SetFontSize(bottomFontSize));
        }

        /// <summary>
        /// Appends one gray, rounded, borderless card to the table, with the value in white bold
        /// above the label in 8-point white. The order of calls decides each card's row and column,
        /// because the table fills cells row by row.
        /// </summary>
        private void AddAnalysisPair(Table table, string label, string value)
        {
            // Only the exact string "N/A" takes this branch and gets a 16-point value; an empty
            // string from a missing DTO still gets the 20-point font below.
            if (value == "N/A")
            {
                table.AddCell(new iText.Layout.Element.Cell()
                    .SetBorder(iText.Layout.Borders.Border.NO_BORDER)
                    .SetBorderRadius(new BorderRadius(10))
                    .SetBackgroundColor(ColorConstants.GRAY)
                    .SetPadding(8)
                    .SetMargin(15)
                    .SetTextAlignment(TextAlignment.CENTER)
                    .SetVerticalAlignment(VerticalAlignment.MIDDLE) // Center vertically
                    .Add(new Paragraph(value)
                        .SetFontColor(ColorConstants.WHITE)
                        .SetFontSize(16).SimulateBold())
                    .Add(new Paragraph(label)
                        .SetFontColor(ColorConstants.WHITE)
                        .SetFontSize(8))
                    
                );

                // Returning here keeps the card from being added a second time by the code below.
                return;

            }

            // Same card style as the branch above but with a 20-point value, used for counts,
            // percentages and any text other than "N/A".
            table.AddCell(new iText.Layout.Element.Cell()
                    .SetBorder(iText.Layout.Borders.Border.NO_BORDER)
                    .SetBorderRadius(new BorderRadius(10))
                    .SetBackgroundColor(ColorConstants.GRAY)
                    .SetPadding(8)
                    .SetMargin(15)
                    .SetTextAlignment(TextAlignment.CENTER)
                    .SetVerticalAlignment(VerticalAlignment.MIDDLE) // Center vertically
                    .Add(new Paragraph(value)
                        .SetFontColor(ColorConstants.WHITE)
                        .SetFontSize(20).SimulateBold())
                    .Add(new Paragraph(label)
                        .SetFontColor(ColorConstants.WHITE)
                        .SetFontSize(8))
                );
        }
    }
}
