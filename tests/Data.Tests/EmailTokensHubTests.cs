/*
 * Runs the whole program in a test host, with a mail server and a real SignalR hub, to check three
 * things: outgoing e-mail, localization, and JWT handling. Mail tests send through IEmailService,
 * then poll the mbox file that the server appends to until the expected messages appear. Hub tests
 * sign tokens with the program's own IJwtService and connect clients over long polling through the
 * test server's handler. Each client records what it receives as "name:value" strings in one
 * queue. Every wait is polled against the shared Wait limit, so a missing message fails the test
 * instead of hanging it.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Data.Services.Contract;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.JsonWebTokens;
using MimeKit;
using Models.Dto;

namespace Data.Tests;

/// <summary>The program with a JWT key and the account of the SMTP server that .ci/smtp/start.sh starts.</summary>
public class AreaGFactory : AppFactory
{
    /// <summary>
    /// The mbox file that MailTo reads. Every test reads the same file, so each test filters it by
    /// a receiver address of its own.
    /// </summary>
    public const string Mailbox = "/tmp/backend-smtp/mailbox";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Runs first so that the three settings below are applied on top of what the base factory
        // configures.
        base.ConfigureWebHost(builder);
        builder.UseSetting("Jwt:Key", "area-g-test-key-of-at-least-32-bytes!");
        builder.UseSetting("EmailSettings:SmtpUsername", "backend");
        builder.UseSetting("EmailSettings:SmtpPassword", "backend-smtp-test");
    }
}

public class EmailTokensHubTests(AreaGFactory factory) : IClassFixture<AreaGFactory>
{
    /// <summary>
    /// One limit shared by Until, PingUntilGone and MailTo. When it runs out, each of them makes
    /// one last check and then gives up.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Signs a token through the program's own service, reading the key, issuer and audience from
    /// the host's configuration, so the hub validates it with the same values. A new TenantId is
    /// generated on every call.
    /// </summary>
    private string Token(string userId)
    {
        using var scope = factory.Scope();
        var configuration = scope.Get<IConfiguration>();
        return scope.Get<IJwtService>().GenerateJwtToken(new JwtToken
        {
            UserId = userId, UserEmail = $"{userId}@example.com", UserName = userId, RoleName = "Admin", ParentId = "",
            OwnerId = "", ParentRoleName = "", Timezone = "UTC", TenantId = Guid.NewGuid(), NotificationByEmail = true,
            ExpiryDays = 1, JwtKey = configuration["Jwt:Key"], Issuer = configuration["Jwt:Issuer"], Audience = configuration["Jwt:Audience"],
        });
    }

    /// <summary>A hub client with the token in the access_token query string, over long polling through the test server.</summary>
    private async Task<(HubConnection connection, ConcurrentQueue<string> received)> Connect(string token)
    {
        // The query-string token is how the hub client authenticates here. Sending every request
        // through factory.Server.CreateHandler keeps the traffic in memory, and long polling keeps
        // it all on plain HTTP requests through that handler.
        var connection = new HubConnectionBuilder()
            .WithUrl($"http://localhost/hubs/message?access_token={token}", options =>
            {
                options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler();
                options.Transports = HttpTransportType.LongPolling;
            })
            .Build();
        // One queue collects all handlers in arrival order. Tests can then compare it to an
        // expected sequence or wait on its count.
        var received = new ConcurrentQueue<string>();
        foreach (var name in new[] { "FromServer", "SendMsg" })
            connection.On<string>(name, message => received.Enqueue($"{name}:{message}"));
        foreach (var name in new[] { "TotalPendingRequests", "TotalLocationPendingRequests", "TotalCategoryPendingRequests",
                     "TotalOrganizationPendingRequests", "TotalEntityPendingRequests" })
            connection.On<int>(name, count => received.Enqueue($"{name}:{count}"));
        foreach (var name in new[] { "OnEntityAcceptInvitation", "OnChangeRequestStatus" })
            connection.On<bool>(name, flag => received.Enqueue($"{name}:{flag}"));
        // Throws an HttpRequestException when the server refuses the negotiation. The token tests
        // rely on this.
        await connection.StartAsync();
        return (connection, received);
    }

    private static async Task Until(Func<bool> condition)
    {
        // Checks every 50 ms until the condition holds or Wait has passed. The closing assert
        // turns a timeout into a test failure.
        var end = DateTime.UtcNow + Wait;
        while (!condition() && DateTime.UtcNow < end) await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>Asks the hub for its connection list until the closed connection <paramref name="gone"/> has left it; gives the last answer.</summary>
    private static async Task<string> PingUntilGone(HubConnection connection, ConcurrentQueue<string> received, string gone)
    {
        // The server removes a closed connection asynchronously, so the list is asked for again
        // until the gone id drops out or time runs out.
        var end = DateTime.UtcNow + Wait;
        string answer;
        do
        {
            // Clears the queue first, so that Single below sees only the answer to this ping. A
            // second message arriving at the same time would make Single throw.
            received.Clear();
            await connection.InvokeAsync("HandleClientRequest", "ping");
            await Until(() => !received.IsEmpty);
            answer = received.Single();
        } while (answer.Contains(gone) && DateTime.UtcNow < end);
        return answer;
    }

    /// <summary>
    /// Returns as soon as at least count matching messages are in the file. After Wait it returns
    /// whatever it has found, which may be fewer, and leaves the count check to the caller.
    /// </summary>
    internal static async Task<List<MimeMessage>> MailTo(string address, int count)
    {
        var messages = new List<MimeMessage>();
        var end = DateTime.UtcNow + Wait;
        do
        {
            // The whole file is parsed again on each pass, so the list is emptied first to avoid
            // counting a message twice.
            messages.Clear();
            // FileShare.ReadWrite lets the mail server keep appending while the test reads.
            await using var stream = new FileStream(AreaGFactory.Mailbox, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var parser = new MimeParser(stream, MimeFormat.Mbox);
            try
            {
                while (!parser.IsEndOfStream)
                {
                    var message = await parser.ParseMessageAsync();
                    // Matches on any To address, so messages for other tests in the same mailbox
                    // are skipped.
                    if (message.To.Mailboxes.Any(m => m.Address == address)) messages.Add(message);
                }
                if (messages.Count >= count) break;
            }
            catch (FormatException) { } // a message is still being written: read again
            await Task.Delay(100);
        } while (DateTime.UtcNow < end);
        return messages;
    }

    [Fact]
    public async Task Send_TemplateFileAndLocalized_AreDeliveredBySmtp()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        await File.WriteAllTextAsync(Path.Combine(folder, "report.html"), "<p>{HEADING}</p><p>Dear {{userName}}</p>");
        // A new address per run keeps this test's three messages apart from anything already in
        // the mailbox.
        var receiver = $"{Guid.NewGuid():N}@example.com";
        using var scope = factory.Scope();
        // The loader returns the file text unchanged, with both placeholder styles still in it.
        Assert.Equal("<p>{HEADING}</p><p>Dear {{userName}}</p>", scope.Get<IEmailTemplatesService>().LoadHtmlTemplate(Path.Combine(folder, "report.html")));
        var email = scope.Get<IEmailService>();

        await email.Send(new EmailTemplateData
        {
            ReceiverEmail = receiver, Subject = "Plain", ServerPath = folder, EmailTemplateName = "report.html",
            Parameters = new() { ["userName"] = "Ana" },
        });
        // With "es", the subject key becomes its Spanish text. {HEADING} is replaced by a value
        // that itself contains {{userName}}, and that value is then filled with Luis. So
        // single-brace values are inserted before double-brace ones.
        await email.Send(new EmailTemplateData
        {
            ReceiverEmail = receiver, Subject = "ReportReadySubject", ServerPath = folder, EmailTemplateName = "report.html",
            Parameters = new() { ["HEADING"] = "Report of {{userName}}", ["userName"] = "Luis" },
        }, "es");
        // PlanHtml supplies the body directly; no ServerPath or template file is given.
        await email.Send(new EmailTemplateData { ReceiverEmail = receiver, Subject = "Html only", PlanHtml = "<b>{{code}}</b>", Parameters = new() { ["code"] = "42" } });

        // The server may deliver the three in any order.
        var mail = (await MailTo(receiver, 3)).ToDictionary(m => m.Subject);
        Assert.Equal(3, mail.Count);
        // TrimEnd removes any trailing whitespace the transport adds to the body.
        Assert.Equal("<p>{HEADING}</p><p>Dear Ana</p>", mail["Plain"].HtmlBody.TrimEnd());
        Assert.Equal("<p>Report of Luis</p><p>Dear Luis</p>", mail["Su informe está listo"].HtmlBody.TrimEnd());
        Assert.Equal("<b>42</b>", mail["Html only"].HtmlBody.TrimEnd());
    }

    [Fact]
    public void Localization_FollowsTheCultureAndFallsBackToTheKey()
    {
        using var scope = factory.Scope();
        var localization = scope.Get<ILocalizationService>();

        // NOTE's value brings in {{userName}}, which is then filled. {{missing}} has no parameter
        // and stays. The expectation also keeps {{Other}} unreplaced, even though a value for
        // Other is given.
        var (body, subject) = localization.GetLocalizedEmailTemplate("{NOTE}|{{userName}}|{{Other}}", "ReportReadySubject", "en",
            new Dictionary<string, string> { ["NOTE"] = "{{userName}} and {{missing}}", ["userName"] = "Ana", ["Other"] = "x" });
        Assert.Equal("Your report is ready", subject);
        Assert.Equal("Ana and {{missing}}|Ana|{{Other}}", body);
        // GetLocalizedTemplate takes no culture. It answers in English here because the previous
        // call used "en".
        Assert.Equal("Hello Ana", localization.GetLocalizedTemplate("Greeting", "Ana"));

        // A subject key with no resource comes back as the key itself.
        Assert.Equal("Unknown subject", localization.GetLocalizedEmailTemplate("", "Unknown subject", "es").emailSubject);
        Assert.Equal("Hola Ana", localization.GetLocalizedTemplate("Greeting", "Ana"));
        // Restores the culture so that later tests on this thread don't inherit Spanish.
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
    }

    [Fact]
    public async Task Tokens_CarryTheUserAndABlacklistedTokenIsRefused()
    {
        var userId = Guid.NewGuid().ToString();
        var token = Token(userId);
        var read = new JsonWebToken(token);
        // The user id is carried in the "nameid" claim.
        Assert.Equal(userId, read.GetClaim("nameid").Value);
        // Two tokens for the same user differ in this claim, so each token can be blocked on its
        // own.
        Assert.NotEqual(read.GetClaim("urn:AlwaysUniqueId").Value, new JsonWebToken(Token(userId)).GetClaim("urn:AlwaysUniqueId").Value);

        // Connecting and stopping shows the token is accepted before it is blocked.
        var (connection, _) = await Connect(token);
        await connection.StopAsync();

        using var scope = factory.Scope();
        var validation = scope.Get<ITokenValidationService>();
        Assert.False(validation.IsTokenBlacklisted(read));
        await scope.Get<IJwtService>().AddBlockList(token);
        Assert.True(validation.IsTokenBlacklisted(read));
        // After blocking, the hub refuses the same token at connection time.
        await Assert.ThrowsAsync<HttpRequestException>(() => Connect(token));

        // Replacing the last two characters damages the signature. This client uses the default
        // transports rather than long polling, and negotiation still fails.
        var forged = new HubConnectionBuilder().WithUrl($"http://localhost/hubs/message?access_token={token[..^2]}xx",
            options => options.HttpMessageHandlerFactory = _ => factory.Server.CreateHandler()).Build();
        await Assert.ThrowsAsync<HttpRequestException>(() => forged.StartAsync());
    }

    [Fact]
    public async Task Hub_ReachesOnlyTheNamedUsers_AnswersAndDropsTheDisconnected()
    {
        string userA = Guid.NewGuid().ToString(), userB = Guid.NewGuid().ToString();
        var (a, receivedA) = await Connect(Token(userA));
        var (b, receivedB) = await Connect(Token(userB));
        using var scope = factory.Scope();
        var hub = scope.Get<IMessageHubService>();

        await hub.SendNotification([userA], "hello");
        // Type runs from 0 to 5 with count 10 + type. The expected list stops at 14 (type 4), so
        // the test needs type 5 to reach none of the handlers that Connect registers.
        for (var type = 0; type <= 5; type++) await hub.TotalPendingRequests([userA], 10 + type, type);
        await hub.EntityAcceptInvitation([userA]);
        await hub.OnChangeRequestStatus([userA]);
        // Called by client A, it still reaches only userB; A's queue gets no "fence".
        await a.InvokeAsync("SendNotification", new[] { userB }, "fence");  // a client invokes a list-taking method

        string[] expected = ["SendMsg:hello", "TotalPendingRequests:10", "TotalLocationPendingRequests:11", "TotalCategoryPendingRequests:12",
            "TotalOrganizationPendingRequests:13", "TotalEntityPendingRequests:14", "OnEntityAcceptInvitation:True", "OnChangeRequestStatus:True"];
        // Waits for counts first; the exact order is checked only once all the messages are there.
        await Until(() => receivedA.Count >= expected.Length && receivedB.Count >= 1);
        Assert.Equal(expected, receivedA);
        Assert.Equal(["SendMsg:fence"], receivedB);

        // B's ping answer also reaches A. The FromServer text includes B's connection id.
        await b.InvokeAsync("HandleClientRequest", "ping");
        await Until(() => receivedA.Any(m => m.StartsWith("FromServer:")));
        Assert.Contains(b.ConnectionId, receivedA.Single(m => m.StartsWith("FromServer:")));

        var idA = a.ConnectionId;
        await a.StopAsync();
        // A is stopped before this call, so the loop waits until A's id leaves the list.
        var answer = await PingUntilGone(b, receivedB, idA!);
        Assert.DoesNotContain(idA!, answer);
        Assert.Contains(b.ConnectionId!, answer);

        // A user's second connection is reached beside the first, and still is once the first closes.
        var (b2, receivedB2) = await Connect(Token(userB));
        // Both of userB's open connections get the notification.
        await hub.SendNotification([userB], "both");
        await Until(() => receivedB.Contains("SendMsg:both") && receivedB2.Contains("SendMsg:both"));
        var idB = b.ConnectionId;
        await b.StopAsync();
        // Waits for the first connection to be dropped before sending again. This shows that
        // removing one connection keeps the user's other connection reachable.
        await PingUntilGone(b2, receivedB2, idB!);
        await hub.SendNotification([userB], "still");
        await Until(() => receivedB2.Contains("SendMsg:still"));
        await b2.StopAsync();
    }
}
