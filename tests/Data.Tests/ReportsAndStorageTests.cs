/*
 * Exercises the storage service, the CSV and PDF report generators, the dashboard report records
 * and the report e-mail against a test host from `ReportsFactory`. That factory writes a
 * service-account key file holding a fresh RSA key, so signed URLs can be checked against the
 * public half. Storage tests read the objects back from disk through the local paths of the
 * returned URLs. Report tests generate files first and then store records that point at them, so
 * renaming and deleting act on real objects. Names carry a GUID, so tests that share one host and
 * database do not collide.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Data.Services.Contract;
using Database;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using MimeKit;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.Clients;
using Models.Dto.Dashboard;
using Models.VM;

namespace Data.Tests;

/// <summary>The program with a service-account key file made from a fresh RSA key (and the SMTP account).</summary>
public class ReportsFactory : AreaGFactory
{
    /// <summary>
    /// A fresh 2048-bit key for each factory instance. The signed-URL test verifies signatures with
    /// it, so it must stay the key written into the key file.
    /// </summary>
    public RSA Key { get; } = RSA.Create(2048);
    public string ClientEmail { get; } = "reports@backend-test.iam.gserviceaccount.com";
    /// <summary>
    /// The GUID in the temp file name keeps two factory instances from writing to or deleting the
    /// same key file.
    /// </summary>
    private readonly string keyFile = Path.Combine(Path.GetTempPath(), $"backend-gcs-{Guid.NewGuid():N}.json");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // The base configuration runs first, and the key-file setting below is added on top of it.
        base.ConfigureWebHost(builder);
        // The JSON has the fields of a service-account key, with the private key as PKCS#8 PEM, so
        // any signature made from these credentials can be checked with `Key`.
        File.WriteAllText(keyFile, JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["type"] = "service_account", ["project_id"] = "backend-test", ["private_key_id"] = "key-1",
            ["private_key"] = Key.ExportPkcs8PrivateKeyPem(), ["client_email"] = ClientEmail, ["client_id"] = "1",
            ["token_uri"] = "https://oauth2.googleapis.com/token",
        }));
        // Points the storage options at the file just written, so the services read these
        // credentials instead of any configured ones.
        builder.UseSetting("GCSConfigOptions:GCPStorageAuthFile", keyFile);
    }

    protected override void Dispose(bool disposing)
    {
        // The host is torn down before the key file is removed.
        base.Dispose(disposing);
        File.Delete(keyFile);
    }
}

public class ReportsAndStorageTests(ReportsFactory factory) : IClassFixture<ReportsFactory>
{
    /// <summary>
    /// `FormFile.ContentType` is stored in `Headers`, so `Headers` must be set before it. The
    /// length is the UTF-8 byte count, not the character count, so text with multibyte characters
    /// is not cut short.
    /// </summary>
    private static IFormFile Form(string content, string name, string contentType = "text/plain")
        => new FormFile(new MemoryStream(Encoding.UTF8.GetBytes(content)), 0, Encoding.UTF8.GetByteCount(content), "file", name)
        { Headers = new HeaderDictionary(), ContentType = contentType };

    /// <summary>
    /// Local storage hands back file URIs, so their `LocalPath` is a path on disk. For an https URL
    /// it is just the bucket-and-object path.
    /// </summary>
    private static string LocalPath(object? url) => new Uri((string)url).LocalPath;

    /// <summary>
    /// The 32 hex digits of the GUID make names distinct across tests and across runs that reuse
    /// the storage folders or database.
    /// </summary>
    private static string Unique(string prefix) => $"{prefix}-{Guid.NewGuid():N}";

    /// <summary>
    /// The numbers are picked to show up in the outputs. 4321 needs a thousands separator, the
    /// empty `PreferredContactMethod` is written as N/A, and `ServiceCompletedPercentage` 40 with
    /// `ServiceCompleted` 2 forms the "40% &amp; 2" cell.
    /// </summary>
    private static List<DashboardReport> Reports() =>
    [
        new DashboardReport
        {
            Title = "Weekly", GeneratedAt = new DateTime(2026, 3, 4, 5, 6, 7),
            DashboardKPIsDto = new DashboardKPIsDto
            {
                CustomerKPIsDto = new CustomerKPIsDto { ActiveCustomers = 4321, LeadSourceBreakdown = "Website", PreferredContactMethod = "", LanguagePreference = "Spanish" },
                ReferralInboundKPIsDto = new ReferralInboundKPIsDto { TotalCount = 17, PendingReferrals = 3, AcceptanceRate = 9, ServiceCompletedPercentage = 40, ServiceCompleted = 2 },
                EntityMapKPIsVM = new EntityMapKPIsVM { ActiveEntities = 6, ActiveProviders = 8, TotalStates = 2, TotalCounties = 3, TotalCities = 5 },
            },
        },
    ];

    /// <summary>
    /// The user is saved in its own scope, which is disposed, so later scopes load it from the
    /// database rather than from a tracked instance.
    /// </summary>
    private async Task<User> AddUser(string firstName = "Ana", string lastName = "Lima")
    {
        using var scope = factory.Scope();
        var user = new User { UserName = Guid.NewGuid().ToString("N"), Email = $"{Guid.NewGuid():N}@example.com", FirstName = firstName, LastName = lastName };
        scope.Get<ApplicationDbContext>().Users.Add(user);
        await scope.Get<ApplicationDbContext>().SaveChangesAsync();
        return user;
    }

    [Fact]
    public async Task Storage_KeepsObjectsAsFilesInPrivateAndPublicBucketFolders()
    {
        using var scope = factory.Scope();
        var storage = scope.Get<IGoogleCloudStorageService>();
        var name = Unique("doc") + ".txt";

        // A plain upload goes to the private bucket folder and returns a file URI whose file holds
        // the uploaded bytes.
        IDictionary<string, object?> saved = await storage.UploadFileAsync(Form("private text", "a.txt"), name);
        var privatePath = LocalPath(saved["Url"]);
        Assert.Equal("private text", File.ReadAllText(privatePath));
        Assert.Equal("backend-private", Path.GetFileName(Path.GetDirectoryName(privatePath)));

        // The same object name is reused in the public bucket. The private and public copies do
        // not clash because each bucket is its own folder.
        IDictionary<string, object?> shared = await storage.UploadPublicFileAsync(Form("public text", "b.txt"), name);
        Assert.Equal($"https://storage.googleapis.com/backend-public/{name}", shared["Url"]);
        // With the folder argument, the object lands under backend-public/reports/2026, so the
        // folder becomes part of the object path.
        IDictionary<string, object?> created = await storage.CreateObject("reports/2026", Form("in a folder", "c.txt"), name, true);
        Assert.Equal("in a folder", File.ReadAllText(LocalPath(created["Url"])));
        Assert.EndsWith($"backend-public/reports/2026/{name}", LocalPath(created["Url"]));

        IDictionary<string, object?> fromBase64 = await storage.UploadBase64FileAsync(Convert.ToBase64String(Encoding.UTF8.GetBytes("decoded")), "b64-" + name);
        Assert.Equal("decoded", File.ReadAllText(LocalPath(fromBase64["Url"])));

        // Duplicating copies the private object, so the copy holds the private text, not the
        // public one.
        IDictionary<string, object?> copy = await storage.DuplicateFileAsync(name, "copy-" + name);
        Assert.Equal("private text", File.ReadAllText(LocalPath(copy["Url"])));

        // Renaming inside the folder moves the file. The old file is gone afterwards, and the new
        // public URL carries the folder and the new name.
        IDictionary<string, object?> renamed = await storage.RenameObject("reports/2026", name, "renamed-" + name, true);
        Assert.Equal(200, renamed["StatusCode"]);
        Assert.Equal($"https://storage.googleapis.com/backend-public/reports/2026/renamed-{name}", renamed["Url"]);
        Assert.False(File.Exists(LocalPath(created["Url"])));

        // Deleting the private original leaves the duplicate in place, so a copy does not share
        // storage with its source.
        IDictionary<string, object?> deleted = await storage.DeleteFileAsync(name);
        Assert.Equal(200, deleted["Status"]);
        Assert.False(File.Exists(privatePath));
        Assert.True(File.Exists(LocalPath(copy["Url"])));
        // With `isPrivate` false, the root-level public upload from above is deleted as well.
        Assert.Equal(200, ((IDictionary<string, object?>)await storage.DeleteFileAsync(name, isPrivate: false))["Status"]);
    }

    [Fact]
    public async Task Storage_MissingObjectOrBadInput_AnswersWithAnErrorStatus()
    {
        using var scope = factory.Scope();
        var storage = scope.Get<IGoogleCloudStorageService>();
        var missing = Unique("missing") + ".pdf";

        // Error results use two key names. `RenameObject` reports under "StatusCode", while the
        // delete, duplicate and Base64 calls use "Status". A missing object gives 404 on rename
        // but 500 on delete and duplicate.
        Assert.Equal(404, ((IDictionary<string, object?>)await storage.RenameObject("", missing, "other.pdf", true))["StatusCode"]);
        Assert.Equal(500, ((IDictionary<string, object?>)await storage.DeleteFileAsync(missing))["Status"]);
        Assert.Equal(500, ((IDictionary<string, object?>)await storage.DuplicateFileAsync(missing, "copy-" + missing))["Status"]);
        // Input that is not valid Base64 is turned down with 400 instead of an exception.
        Assert.Equal(400, ((IDictionary<string, object?>)await storage.UploadBase64FileAsync("not base64!", missing))["Status"]);
    }

    [Fact]
    public async Task SignedUrl_CarriesTheExpiryAndASignatureByTheCredentialsKey()
    {
        using var scope = factory.Scope();
        var storage = scope.Get<IGoogleCloudStorageService>();

        // A timeout of 10 minutes becomes X-Goog-Expires=600, since the query carries the expiry
        // in seconds.
        var url = new Uri(await storage.GetSignedUrlAsync("reports/weekly.pdf", isPrivate: true, timeOutInMinutes: 10));
        var publicUrl = new Uri(await storage.GetSignedUrlAsync("weekly.pdf", isPrivate: false));

        // The bucket is the first path segment, and the object name, including its folder, follows
        // unchanged.
        Assert.Equal("/backend-private/reports/weekly.pdf", url.AbsolutePath);
        Assert.Equal("/backend-public/weekly.pdf", publicUrl.AbsolutePath);
        // The signature is the last query parameter. Everything before "&X-Goog-Signature=" is the
        // signed query, and the hex after it holds the signature bytes.
        var query = url.Query.TrimStart('?');
        var signed = query[..query.IndexOf("&X-Goog-Signature=", StringComparison.Ordinal)];
        var signature = Convert.FromHexString(query[(signed.Length + "&X-Goog-Signature=".Length)..]);
        Assert.Contains("X-Goog-Expires=600", signed);
        // The credential parameter starts with the service-account e-mail from the key file,
        // escaped as URI data.
        Assert.Contains("X-Goog-Credential=" + Uri.EscapeDataString(factory.ClientEmail), signed);
        // The signed text is the method, the path and the signed query joined by newlines, checked
        // as RSA-SHA256 with PKCS#1 v1.5 padding.
        var data = Encoding.UTF8.GetBytes($"GET\n{url.AbsolutePath}\n{signed}");
        Assert.True(factory.Key.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        // The same signature does not fit another path, so the object path is part of what gets
        // signed.
        Assert.False(factory.Key.VerifyData(Encoding.UTF8.GetBytes($"GET\n/backend-private/other.pdf\n{signed}"), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    [Fact]
    public async Task Csv_WritesTheChosenSectionsAndUploadsThemToThePublicBucket()
    {
        using var scope = factory.Scope();
        var name = Unique("report") + ".csv";

        // Only the Customer Profile and Network sections are asked for, and the upload goes to the
        // csv folder of the public bucket.
        var url = await scope.Get<ICsvReportGenerator>().GenerateAndUploadCsvReport(Reports(), "csv", [ReportTypes.CustomerProfile, ReportTypes.Network], name);

        var lines = File.ReadAllLines(LocalPath(url));
        Assert.EndsWith($"backend-public/csv/{name}", LocalPath(url));
        Assert.Equal("Customer Profiles", lines[0]);
        Assert.StartsWith("Title,GeneratedAt,Total Active Customer Profiles,", lines[1]);
        // The timestamp is written as yyyy-MM-dd HH:mm:ss. 4321 becomes "4,321" in quotes because
        // of its comma, and the empty contact method becomes N/A.
        Assert.StartsWith("Weekly,2026-03-04 05:06:07,\"4,321\",0,0,0%,0%,0%,Website,N/A,Spanish", lines[2]);
        Assert.Contains("Network Management - Network", lines);
        // The five entity-map counts (6, 8, 2, 3, 5) make up one row, in the order they are set.
        Assert.Contains("6,8,2,3,5", lines);
        // Sections that were not picked leave no heading in the file.
        Assert.DoesNotContain("Inbound Referrals", lines);
        Assert.DoesNotContain("Entities", lines);
    }

    [Fact]
    public async Task Pdf_LaysOutTheGreetingAndTheChosenSectionsInARealPdf()
    {
        var user = await AddUser();
        using var scope = factory.Scope();
        var name = Unique("report") + ".pdf";

        // The user id lets the generator greet the user by first and last name.
        var url = await scope.Get<IPdfReportGenerator>().GenerateAndUploadPdfReport(Reports(), "pdf", [ReportTypes.Customer, ReportTypes.InboundReferral], name, user.Id);

        var path = LocalPath(url);
        Assert.StartsWith("%PDF-", File.ReadAllText(path));
        // The PDF is turned to text by the external pdftotext program, and all whitespace runs are
        // collapsed to one space, so the checks do not depend on the line breaks of the layout.
        var text = Regex.Replace(Run("pdftotext", "-raw", path, "-"), @"\s+", " ");
        // "40% & 2" comes from `ServiceCompletedPercentage` 40 and `ServiceCompleted` 2 printed in
        // one cell.
        foreach (var expected in new[] { "Good Morning, Ana Lima", "Title: Weekly", "Customer Profiles", "4,321", "Total Active Customer Profiles", "Inbound Referrals", "Total Inbound Referrals", "40% & 2" })
            Assert.Contains(expected, text);
        Assert.DoesNotContain("Network Management", text);
        Assert.DoesNotContain("Outbound Referrals", text);
    }

    private static string Run(string program, params string[] arguments)
    {
        // Only standard output is redirected. It is read to the end before `WaitForExit`, so a
        // full pipe cannot block the child.
        using var process = Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    [Fact]
    public async Task DashboardReports_AddListRenameAndDelete()
    {
        var user = await AddUser();
        var userId = Guid.Parse(user.Id);
        using var scope = factory.Scope();
        var reports = scope.Get<IDashboardReportService>();
        var title = Unique("Quarterly");
        // An empty folder puts both files at the public bucket root under the title, which is what
        // the rename step relies on.
        var csv = await scope.Get<ICsvReportGenerator>().GenerateAndUploadCsvReport(Reports(), "", [ReportTypes.Network], title + ".csv");
        var pdf = await scope.Get<IPdfReportGenerator>().GenerateAndUploadPdfReport(Reports(), "", [ReportTypes.Network], title + ".pdf", user.Id);
        // The stored URL is the CSV and PDF URLs joined by a comma. A third record belongs to
        // another user, so it must not appear in this user's lists.
        Assert.True(await reports.AddDashboardReportRecord(csv + "," + pdf, [ReportTypes.InboundReferral, ReportTypes.Network], new DateTime(2026, 1, 2), title, userId));
        Assert.True(await reports.AddDashboardReportRecord("", [ReportTypes.ServiceProvider], new DateTime(2026, 2, 3), Unique("Monthly"), userId));
        Assert.True(await reports.AddDashboardReportRecord("", [ReportTypes.Network], DateTime.Now, Unique("Other"), Guid.NewGuid()));

        // Page 0 with size 1 shows the user's two records as the total, with one more page left.
        // The later-generated Monthly record comes first.
        var all = JsonSerializer.SerializeToElement((await reports.GetAllReports(userId, 0, 1)).Data);
        Assert.Equal(2, all.GetProperty("totalCount").GetInt32());
        Assert.True(all.GetProperty("hasNextPage").GetBoolean());
        Assert.StartsWith("Monthly", all.GetProperty("Reports")[0].GetProperty("Title").GetString());
        // Filter kind 2 with a report-type name returns only the record whose types include
        // InboundReferral.
        var byType = JsonSerializer.SerializeToElement((await reports.GetAllReports(userId, 0, 10, 2, "InboundReferral")).Data).GetProperty("Reports");
        var report = Assert.Single(byType.EnumerateArray());
        Assert.Equal(title, report.GetProperty("Title").GetString());
        // `GeneratedAt` comes back as text in "MMMM d, yyyy" form.
        Assert.Equal("January 2, 2026", report.GetProperty("GeneratedAt").GetString());
        // Filter kind 1 with a title finds exactly the record with that title.
        Assert.Equal(1, JsonSerializer.SerializeToElement((await reports.GetAllReports(userId, 0, 10, 1, title)).Data).GetProperty("totalCount").GetInt32());

        var id = report.GetProperty("Id").GetGuid();
        var newTitle = Unique("Renamed");
        // Renaming the record also renames its stored files. The new URL list keeps the
        // CSV-then-PDF order under the new title.
        var renamed = await reports.UpdateReportName(new UpdateReportDto { Id = id, Title = newTitle }, userId);
        Assert.Equal(200, renamed.StatusCode);
        Assert.Equal($"https://storage.googleapis.com/backend-public/{newTitle}.csv,https://storage.googleapis.com/backend-public/{newTitle}.pdf",
            JsonSerializer.SerializeToElement(renamed.Data).GetProperty("URL").GetString());
        // The CSV under the old name is gone, and the PDF now sits in the same folder under the
        // new title.
        Assert.False(File.Exists(LocalPath(csv)));
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(LocalPath(pdf))!, newTitle + ".pdf")));

        // A second delete of the same id answers 404. Only the Monthly record of this user is
        // left.
        Assert.Equal(200, (await reports.DeleteReport(id, userId)).StatusCode);
        Assert.Equal(404, (await reports.DeleteReport(id, userId)).StatusCode);
        Assert.Equal(1, JsonSerializer.SerializeToElement((await reports.GetAllReports(userId)).Data).GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task RenameReport_RefusesASlashATakenNameAMissingReportOrMissingFiles()
    {
        var user = await AddUser();
        var userId = Guid.Parse(user.Id);
        using var scope = factory.Scope();
        var reports = scope.Get<IDashboardReportService>();
        var (first, second) = (Unique("First"), Unique("Second"));
        await reports.AddDashboardReportRecord("", [ReportTypes.Network], DateTime.Now, first, userId);
        await reports.AddDashboardReportRecord("", [ReportTypes.Network], DateTime.Now, second, userId);
        var id = JsonSerializer.SerializeToElement((await reports.GetAllReports(userId, 0, 10, 1, first)).Data).GetProperty("Reports")[0].GetProperty("Id").GetGuid();

        // Titles with a slash or backslash, or with no title at all, are refused with 400 before
        // any lookup.
        Assert.Equal(400, (await reports.UpdateReportName(new UpdateReportDto { Id = id, Title = "a/b" }, userId)).StatusCode);
        Assert.Equal(400, (await reports.UpdateReportName(new UpdateReportDto { Id = id, Title = "a\\b" }, userId)).StatusCode);
        Assert.Equal(400, (await reports.UpdateReportName(new UpdateReportDto { Id = id }, userId)).StatusCode);
        // A title that another record of the same user already has gives 409.
        Assert.Equal(409, (await reports.UpdateReportName(new UpdateReportDto { Id = id, Title = second }, userId)).StatusCode);
        // The report looked up under a different user id is not found, so the lookup is scoped to
        // the owner.
        Assert.Equal(404, (await reports.UpdateReportName(new UpdateReportDto { Id = id, Title = Unique("x") }, Guid.NewGuid())).StatusCode);
        // Its CSV and PDF were never stored: the rename fails and the title stays.
        Assert.Equal(500, (await reports.UpdateReportName(new UpdateReportDto { Id = id, Title = Unique("Third") }, userId)).StatusCode);
        // After the failed rename, the record is still found under its first title.
        Assert.Equal(1, JsonSerializer.SerializeToElement((await reports.GetAllReports(userId, 0, 10, 1, first)).Data).GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task SendReportGenerationEmail_MailsTheUserAboutTheReport()
    {
        var user = await AddUser("Rita", "Gomes");
        using var scope = factory.Scope();
        var reports = scope.Get<IDashboardReportService>();

        // Returns true once the mail is sent. The report types are joined with ", " and the date
        // text is passed through as given.
        Assert.True(await reports.SendReportGenerationEmail(Guid.Parse(user.Id), "Weekly-2026.csv", ["Network", "InboundReferral"], "March 4, 2026"));
        // An unknown user id gives false, and no mail goes out for it.
        Assert.False(await reports.SendReportGenerationEmail(Guid.NewGuid(), "Weekly-2026.csv", ["Network"], "March 4, 2026"));

        // Exactly one mail reaches the user, so the failed call above sent nothing to this
        // address.
        var mail = Assert.Single(await EmailTokensHubTests.MailTo(user.Email, 1));
        Assert.Equal("Your dashboard report is ready", mail.Subject);
        foreach (var expected in new[] { "Rita Gomes", "Weekly-2026.csv", "Network, InboundReferral", "March 4, 2026" })
            Assert.Contains(expected, mail.HtmlBody);
    }
}
