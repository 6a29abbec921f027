using Data.Services.Contract;

namespace Data.Services.Implementation;

public class EmailTemplatesService : IEmailTemplatesService
{
    /// <summary>
    /// Reads the whole file synchronously. A missing path throws rather than returning empty.
    /// </summary>
    public string LoadHtmlTemplate(string filePath)
    {
        // Read the content of the email HTML template from the specified file path
        return File.ReadAllText(filePath);
    }
}
