/*
 * Builds an HTML email body and delivers it over SMTP with MailKit. Send picks the body from a
 * template file or from PlanHtml. It fills the placeholders either through the localization
 * service or by plain text replacement, then hands the result to SendEmailAsync. SendEmailAsync
 * reads the server, port, sender and credentials from the EmailSettings configuration section on
 * every call, connects, authenticates and sends one message. Delivery errors are logged and turned
 * into a false result rather than an exception.
 */
using Data.Services.Contract;
using MailKit.Net.Smtp;
using MimeKit;
using Models.Dto;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Implementation of IEmailService for sending email
    /// </summary>
    
    public class EmailService : IEmailService
    {
        private readonly IConfiguration _configuration;
        private ILogger<EmailService> _logger;
        private readonly ILocalizationService localizationService;

        public EmailService(IConfiguration configuration, ILogger<EmailService> logger, ILocalizationService localizationService)
        {
            _configuration = configuration;
            _logger = logger;
            this.localizationService = localizationService;
        }

            /// <summary>
            /// A non-empty EmailTemplateName wins over PlanHtml: the file is read and replaces that
            /// body, and with neither set the body is an empty string.
            /// </summary>
            public async Task Send(EmailTemplateData data, string? language = null)
            {
                string template = data.PlanHtml ?? string.Empty; // Default to PlanHtml if no template name

                if (!string.IsNullOrEmpty(data.EmailTemplateName))
                {
                    template = await GetTemplate(data.ServerPath, data.EmailTemplateName);
                }

                // With a language, the localization service returns both the body and the subject,
                // so data.Subject is overwritten before sending; without one, only the body
                // changes.
                if (!string.IsNullOrEmpty(language))
                {
                    (template, data.Subject) = localizationService.GetLocalizedEmailTemplate(template, data.Subject, language, data.Parameters);
                }
                else
                {
                    foreach (var param in data.Parameters)
                    {
                        // Each parameter replaces every occurrence of its key wrapped in double
                        // braces, so key Code with value 42 turns {{Code}} into 42; placeholders
                        // with no matching parameter stay as written.
                        template = template.Replace("{{" + param.Key + "}}", param.Value);
                    }
                }
                
                await SendEmailAsync(data.ReceiverEmail, data.Subject,  template);
            }

        private async Task<string> GetTemplate(string serverPath, string templatePath)
        {
            // The template name is taken relative to ServerPath; a missing file throws from here,
            // before any SMTP work starts.
            return await File.ReadAllTextAsync(Path.Combine(serverPath, templatePath));
        }


        private async Task<bool> SendEmailAsync(string email, string subject, string message)
        {
            try
            {
                   var smtpServer = _configuration["EmailSettings:SmtpServer"];
                    // A missing or non-numeric port throws here, inside the outer try, so it ends
                    // as a logged false result.
                    var smtpPort = int.Parse(_configuration["EmailSettings:SmtpPort"]!);
                    var senderName = _configuration["EmailSettings:SenderName"];
                    var senderEmail = _configuration["EmailSettings:SenderEmail"];
                    var smtpUsername = _configuration["EmailSettings:SmtpUsername"];
                    var smtpPassword = _configuration["EmailSettings:SmtpPassword"];

                _logger.LogInformation("*************** ########: calling MimeMessage Setup: ");


                // Create the email message
                var mailMessage = new MimeMessage();
                mailMessage.From.Add(new MailboxAddress(senderName, senderEmail));
                mailMessage.To.Add(new MailboxAddress("", email));
                mailMessage.Subject = subject;
                mailMessage.Body = new TextPart("html") { Text = message };

                // Configure the SMTP client
                using var smtpClient = new MailKit.Net.Smtp.SmtpClient();
                _logger.LogInformation("*************** ########: calling ConnectAsync(): ");
                // The third argument asks MailKit for SSL from the start of the connection.
                smtpClient.Connect(smtpServer, smtpPort, true);
                _logger.LogInformation("*************** ########: calling AuthenticateAsync(): ");

                smtpClient.Authenticate(smtpUsername, smtpPassword);

                try
                {
                    _logger.LogInformation("*************** ########: calling SendAsync(): ");
                    smtpClient.Send(mailMessage);
                    _logger.LogInformation("*************** ########: EMAIL SENT!!!!!!!");
                }
                catch (Exception ex)
                {
                    _logger.LogInformation("******** ERROR ******* ########: ERROR WHILE SENDING EMAIL: ");
                    _logger.LogInformation("Error While trying to sending");
                    _logger.LogError(ex.Message);
                    // Rethrowing lets the finally block disconnect first; the outer catch then
                    // logs again and returns false.
                    throw;
                }
                finally
                {
                    // Disconnect(true) sends QUIT before closing, and runs whether or not the send
                    // succeeded.
                    smtpClient.Disconnect(true);
                }

                return true;
            }
           catch (Exception e)
           {
                _logger.LogInformation("Error inside EmailService:  ");
                _logger.LogError(e.Message);
                _logger.LogError(e?.InnerException?.Message);
               return false;
           }
        }
    }
}
