/*
 * Builds a multi-section dashboard CSV in memory and uploads it through the injected storage
 * service, returning the URL found in the upload result; a second method writes any record list to
 * a timestamped local CSV file. GenerateAndUploadCsvReport appends one block per requested report
 * type, in a fixed order, with each block holding a title row, a hand-written header row and one
 * row per report. The finished stream is rewound, wrapped as a form file and passed to
 * CreateObject. GenerateSectionCsv does not use the storage service and works only on the local
 * file system.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Data.Services.Contract;
using Microsoft.AspNetCore.Http;
using Models.Dto.Dashboard;
using System.Globalization;
using System.IO;
using System.Text;

namespace Data.Services.Implementation;

/// <summary>
/// Depends on the storage service only for the upload step; all CSV text is produced locally.
/// </summary>
public class CsvReportGenerator : ICsvReportGenerator
{
    /// <summary>
    /// Set once by the constructor and used only by GenerateAndUploadCsvReport.
    /// </summary>
    private IGoogleCloudStorageService _objectStorageService;
    public CsvReportGenerator(IGoogleCloudStorageService objectStorageService)
    {
        _objectStorageService = objectStorageService;
    }
    /// <summary>
    /// Section order is fixed by the if-blocks below, not by the order of reportTypes, and a type
    /// listed twice still yields one section. An empty reports list still writes each selected
    /// section's title and header rows. With an empty reportTypes the file is empty, but it is
    /// still uploaded.
    /// </summary>
    public async Task<string> GenerateAndUploadCsvReport(List<DashboardReport> reports, string cloudStoragePath, List<ReportTypes> reportTypes, string fileName, bool fromUser = false)
    {
        // The stream outlives both writers so it can be rewound and uploaded after they are
        // disposed.
        using var memoryStream = new MemoryStream();

        // Create CSV Configuration
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            Delimiter = ",",
            Encoding = Encoding.UTF8,
            IgnoreReferences = true,
            MissingFieldFound = null
        };
        // Write to memory stream
        using (var streamWriter = new StreamWriter(memoryStream, Encoding.UTF8, leaveOpen: true))
        using (var csvWriter = new CsvWriter(streamWriter, config, false))
        {
            // Only this section starts each row with Title and GeneratedAt, so its columns do not
            // line up with the other sections' columns.
            if (reportTypes.Contains(ReportTypes.Customer))
            {
                csvWriter.WriteField("Customer Profiles");
                csvWriter.NextRecord();
                // Header
                csvWriter.WriteField("Title");
                csvWriter.WriteField("GeneratedAt");
                csvWriter.WriteField("Total Active Customer Profiles");
                csvWriter.WriteField("Satisfied Customers");
                csvWriter.WriteField("Avg. Customer Satisfaction with Referral Process");
                csvWriter.WriteField("Likelihood to Recommend Referral Service");
                csvWriter.WriteField("Provider Service Satisfaction");
                csvWriter.WriteField("Likelihood to Return to Provider");
                csvWriter.WriteField("Lead Source Breakdown");
                csvWriter.WriteField("Preferred Contact Method Distribution");
                csvWriter.WriteField("Language Preference Distribution");
                csvWriter.NextRecord();
                // Each dashboard report becomes one data row, and its cells are written in header
                // order. Adding a header without the matching field shifts every later column.
                foreach (var report in reports)
                {
                    csvWriter.WriteField(report.Title);
                    // Metric row
                    csvWriter.WriteField(report.GeneratedAt.ToString("yyyy-MM-dd HH:mm:ss"));
                    // If DashboardKPIsDto or CustomerKPIsDto is null, the null-conditional chain
                    // gives null instead of throwing. N0 uses the current culture, not the
                    // invariant one in the config, and rounds to a whole number, so 1234.6 becomes
                    // "1,235". CsvHelper quotes a field that contains the comma delimiter.
                    csvWriter.WriteField(report.DashboardKPIsDto?.CustomerKPIsDto?.ActiveCustomers.ToString("N0"));
                    csvWriter.WriteField(report.DashboardKPIsDto?.CustomerKPIsDto?.SatisfiedCustomers.ToString("N0"));
                    csvWriter.WriteField(report.DashboardKPIsDto?.CustomerKPIsDto?.AvgCustomerSatisfication.ToString("N0"));
                    // Concatenating null with "%" gives "%", so a missing DTO yields a bare
                    // percent sign rather than an empty cell. For example, 87.4 gives "87%".
                    csvWriter.WriteField(report.DashboardKPIsDto?.CustomerKPIsDto?.LikelihoodRecommendReferral.ToString("N0") + "%");
                    csvWriter.WriteField(report.DashboardKPIsDto?.CustomerKPIsDto?.ProviderServiceSatisfication.ToString("N0") + "%");
                    csvWriter.WriteField(report.DashboardKPIsDto?.CustomerKPIsDto?.LikelihoodReturnProvider.ToString("N0") + "%");
                    // "N/A" is written when the chain yields null or an empty string. Otherwise
                    // the value's ToString text is written, which for a collection type is its
                    // type name rather than its contents.
                    csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.CustomerKPIsDto?.LeadSourceBreakdown.ToString()) ? "N/A" : report.DashboardKPIsDto?.CustomerKPIsDto?.LeadSourceBreakdown.ToString());
                    csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.CustomerKPIsDto?.PreferredContactMethod.ToString()) ? "N/A" : report.DashboardKPIsDto?.CustomerKPIsDto?.PreferredContactMethod.ToString());
                    csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.CustomerKPIsDto?.LanguagePreference.ToString()) ? "N/A" : report.DashboardKPIsDto?.CustomerKPIsDto?.LanguagePreference.ToString());
                    csvWriter.NextRecord();
                }
                // Three empty records leave blank lines between this block and the next. Every
                // section ends the same way.
                csvWriter.NextRecord();
                csvWriter.NextRecord();
                csvWriter.NextRecord();
            }
            if (reportTypes.Contains(ReportTypes.InboundReferral))
            {
                csvWriter.WriteField("Inbound Referrals");
                csvWriter.NextRecord();
                // Header
                csvWriter.WriteField("Total Inbound Referrals");
                csvWriter.WriteField("Pending Inbound Referrals");
                csvWriter.WriteField("Provider Acceptance Rate");
                csvWriter.WriteField("Escalated Referrals");
                // A single combined cell holds both the rate and the count, for example "75% &
                // 30". Splitting it would need a matching extra header.
                csvWriter.WriteField("Referral Completion Rate and Count");
                csvWriter.NextRecord();
                foreach (var report in reports)
                {
                    csvWriter.WriteField(report.DashboardKPIsDto?.ReferralInboundKPIsDto?.TotalCount.ToString("N0"));
                    csvWriter.WriteField(report.DashboardKPIsDto?.ReferralInboundKPIsDto?.PendingReferrals.ToString("N0"));
                    csvWriter.WriteField(report.DashboardKPIsDto?.ReferralInboundKPIsDto?.AcceptanceRate.ToString("N0") + "%");
                    csvWriter.WriteField(report.DashboardKPIsDto?.ReferralInboundKPIsDto?.EscalatedReferrals.ToString("N0"));
                    // When ReferralInboundKPIsDto is null, both interpolated parts are empty, so
                    // the cell reads "% & ".
                    csvWriter.WriteField($"{report.DashboardKPIsDto?.ReferralInboundKPIsDto?.ServiceCompletedPercentage.ToString("N0")}% & " + report.DashboardKPIsDto?.ReferralInboundKPIsDto?.ServiceCompleted.ToString("N0"));
                    csvWriter.NextRecord();
                }
                csvWriter.NextRecord();
                csvWriter.NextRecord();
                csvWriter.NextRecord();
            }
            if (reportTypes.Contains(ReportTypes.OutboundReferral))
            {
                csvWriter.WriteField("Outbound Referrals");
                csvWriter.NextRecord();
                // Header
                csvWriter.WriteField("Total Outbound Referrals");
                csvWriter.WriteField("Pending Outbound Referrals");
                csvWriter.WriteField("Pending Connection");
                csvWriter.WriteField("Referral Completion Rate and Count");
                csvWriter.WriteField("Late Acceptance");
                csvWriter.WriteField("Provider Acceptance Rate");
                csvWriter.WriteField("Escalated Referrals");
                csvWriter.NextRecord();
                foreach (var report in reports)
                {
                    csvWriter.WriteField(report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.TotalCount.ToString("N0"));
                    csvWriter.WriteField(report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.PendingReferrals.ToString("N0"));
                    csvWriter.WriteField(report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.PendingConnection.ToString("N0"));
                    csvWriter.WriteField($"{report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.ServiceCompletedPercentage.ToString("N0")}% & {report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.ServiceCompletedCount.ToString("N0")}");
                    csvWriter.WriteField(report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.LateAcceptance.ToString("N0"));
                    csvWriter.WriteField(report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.AcceptanceRate.ToString("N0") + "%");
                    csvWriter.WriteField(report.DashboardKPIsDto?.ReferralOutboundKPIsDto?.EscalatedReferrals.ToString("N0"));
                    csvWriter.NextRecord();
                }
                csvWriter.NextRecord();
                csvWriter.NextRecord();
                csvWriter.NextRecord();
            }
            if (reportTypes.Contains(ReportTypes.ServiceCategory))
            {
                csvWriter.WriteField("My Network - Service Categories");
                csvWriter.NextRecord();
                // Header
                csvWriter.WriteField("Top Category by Referral Volume");
                csvWriter.WriteField("Top Category in Network");
                csvWriter.NextRecord();
                foreach (var report in reports)
                {
                    // These values use ?. before ToString, so a null category falls through to
                    // "N/A" instead of throwing.
                    csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryByReferral?.ToString()) ? "N/A" : report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryByReferral?.ToString());
                    csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryInNetwork?.ToString()) ? "N/A" : report.DashboardKPIsDto?.CategoryKPIsDto?.TopCategoryInNetwork?.ToString());
                    csvWriter.NextRecord();
                }
                csvWriter.NextRecord();
                csvWriter.NextRecord();
                csvWriter.NextRecord();
            }
            if (reportTypes.Contains(ReportTypes.ServiceLocation))
            {
                csvWriter.WriteField("My Network - Service Locations");
                csvWriter.NextRecord();
                // Header
                csvWriter.WriteField("Top Location by Referral Volume");
                csvWriter.WriteField("Total Cities/States in Network");
                csvWriter.NextRecord();
                foreach (var report in reports)
                {
                    csvWriter.WriteField(string.IsNullOrEmpty(report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TopLocation?.ToString()) ? "N/A" : report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TopLocation?.ToString());
                    // Null parts interpolate as empty strings, so 12 cities and 3 states give
                    // "12/3", and a missing DTO gives "/". CsvHelper leaves no value unformatted
                    // here because no N0 formatting is applied.
                    csvWriter.WriteField($"{report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TotalCities}/{report.DashboardKPIsDto?.EntityLocationsKPIsDto?.TotalStates}");
                    csvWriter.NextRecord();
                }
                csvWriter.NextRecord();
                csvWriter.NextRecord();
                csvWriter.NextRecord();
            }
            if (reportTypes.Contains(ReportTypes.Network))
            {
                csvWriter.WriteField("Network Management - Network");
                csvWriter.NextRecord();
                // Header
                csvWriter.WriteField("Total Active Entities");
                csvWriter.WriteField("Total Active Providers");
                csvWriter.WriteField("Total States");
                csvWriter.WriteField("Total Counties");
                csvWriter.WriteField("Total Cities");
                csvWriter.NextRecord();
                foreach (var report in reports)
                {
                    // The raw values are passed to CsvHelper's generic WriteField, which converts
                    // them, so these cells get no N0 grouping or rounding, unlike the referral
                    // sections.
                    csvWriter.WriteField(report.DashboardKPIsDto?.EntityMapKPIsVM?.ActiveEntities);
                    csvWriter.WriteField(report.DashboardKPIsDto?.EntityMapKPIsVM?.ActiveProviders);
                    csvWriter.WriteField(report.DashboardKPIsDto?.EntityMapKPIsVM?.TotalStates);
                    csvWriter.WriteField(report.DashboardKPIsDto?.EntityMapKPIsVM?.TotalCounties);
                    csvWriter.WriteField(report.DashboardKPIsDto?.EntityMapKPIsVM?.TotalCities);
                    csvWriter.NextRecord();
                }
                csvWriter.NextRecord();
                csvWriter.NextRecord();
                csvWriter.NextRecord();
            }
            if (reportTypes.Contains(ReportTypes.Entity))
            {
                csvWriter.WriteField("Entities");
                csvWriter.NextRecord();
                // Header
                csvWriter.WriteField("Total Active Entities");
                csvWriter.WriteField("Total Inactive Entities");
                csvWriter.WriteField("Total Pending Entities");
                csvWriter.NextRecord();
                foreach (var report in reports)
                {
                    csvWriter.WriteField(report.DashboardKPIsDto?.EntityKPIsDto?.ActiveCount);
                    csvWriter.WriteField(report.DashboardKPIsDto?.EntityKPIsDto?.InActiveCount);
                    csvWriter.WriteField(report.DashboardKPIsDto?.EntityKPIsDto?.PendingCount);
                    csvWriter.NextRecord();
                }
                csvWriter.NextRecord();
                csvWriter.NextRecord();
                csvWriter.NextRecord();
            }
            if (reportTypes.Contains(ReportTypes.ServiceProvider))
            {
                csvWriter.WriteField("Service Provider");
                csvWriter.NextRecord();
                // Header
                csvWriter.WriteField("Total Active Service Providers");
                csvWriter.WriteField("Total Inactive Service Providers");
                csvWriter.WriteField("Total Pending Service Providers");
                csvWriter.NextRecord();
                foreach (var report in reports)
                {
                    csvWriter.WriteField(report.DashboardKPIsDto?.SPKPIsDto?.ActiveCount);
                    csvWriter.WriteField(report.DashboardKPIsDto?.SPKPIsDto?.InActiveCount);
                    csvWriter.WriteField(report.DashboardKPIsDto?.SPKPIsDto?.PendingCount);
                    csvWriter.NextRecord();
                }
                csvWriter.NextRecord();
                csvWriter.NextRecord();
                csvWriter.NextRecord();
            }
            // This is called before the using blocks close, so the written text is pushed into
            // memoryStream. Disposing csvWriter then also disposes streamWriter, because leaveOpen
            // is false for it, while streamWriter keeps memoryStream open.
            streamWriter.Flush();
        }

        // Upload to cloud storage
        memoryStream.Position = 0;
        // The position is reset to zero first so the form file reads the stream from its start.
        // Its length is the full byte count that was written, and fileName becomes the uploaded
        // file's name.
        var formFile = new FormFile(memoryStream, 0, memoryStream.Length, "file", fileName)
        {
            Headers = new HeaderDictionary(),
            ContentType = "text/csv"
        };

        // The path, form file and name are passed through unchanged. The result is then read as a
        // string-keyed dictionary.
        var result = await _objectStorageService.CreateObject(cloudStoragePath, formFile, fileName, true);
        
        // Extract the URL from the result.
        string url = "";
        // A result without a "Url" key, or with a non-string value under that key, makes the
        // method return an empty string rather than fail.
        IDictionary<string, object> resultDict = result;
        if (resultDict.ContainsKey("Url"))
        {
            url = resultDict["Url"] as string ?? "";
        }
        return url; // Return the URL.
    }

    /// <summary>
    /// This method writes to local disk and does not upload. The file lands under
    /// baseDirectory/DashboardReports/Sections, and the name comes from sectionName plus the local
    /// time to the second.
    /// </summary>
    public void GenerateSectionCsv<T>(List<T> data, string baseDirectory, string sectionName)
    {
        var sectionDir = Path.Combine(baseDirectory, "DashboardReports", "Sections");
        // The directory is created, along with any missing parents. An existing directory is left
        // as it is, so repeated calls are fine.
        Directory.CreateDirectory(sectionDir);

        // For example, sectionName "Entities" at 14:05:09 on a given day gives
        // "Entities_yyyyMMdd_140509.csv" with that day's digits. Two calls for the same section
        // within one second share a path, and the later one overwrites the earlier file.
        var filePath = Path.Combine(sectionDir, $"{sectionName}_{DateTime.Now:yyyyMMdd_HHmmss}.csv");

        // The StreamWriter's defaults apply here: an existing file is truncated, and text is
        // written as UTF-8.
        using var writer = new StreamWriter(filePath);
        // Only the invariant culture is set, so the custom delimiter, header and reference
        // settings used by the upload method do not apply here.
        using var csv = new CsvWriter(writer, CultureInfo.InvariantCulture);

        // CsvHelper writes a header from T's public members and then one row per item. Both
        // writers are disposed at the end of the method, which flushes the file.
        csv.WriteRecords(data);
    }
}
