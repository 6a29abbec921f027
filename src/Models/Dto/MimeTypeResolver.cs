using Microsoft.AspNetCore.StaticFiles;

namespace Models.Dto;

/// <summary>Finds the MIME type of a file from its extension (".pdf" or "report.pdf").</summary>
public class MimeTypeResolver
{
    private readonly FileExtensionContentTypeProvider provider = new();

    public string GetMimeType(string extension)
        => provider.TryGetContentType(extension ?? "", out var contentType) ? contentType : "application/octet-stream";
}
