/*
 * Declares a single asynchronous send of email template data, with the language optional.
 */
using Models.Dto;

namespace Data.Services.Contract;

public interface IEmailService
{
    Task Send(EmailTemplateData data, string language = null);
}
