/*
 * Declares one synchronous method that reads an HTML template from a file path.
 */
namespace Data.Services.Contract;

public interface IEmailTemplatesService
{
    string LoadHtmlTemplate(string filePath);
}
