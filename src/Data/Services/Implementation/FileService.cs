using Data.Services.Contract;
using Microsoft.AspNetCore.Http;

namespace Data.Services.Implementation;

/// <summary>Keeps uploaded files on this machine's disk.</summary>
public class FileService : IFileService
{
    /// <summary>Saves the file under <paramref name="serverPath"/> with a new unique name and returns that name
    /// (what <c>Attachments.Path</c> keeps, relative to the folder).</summary>
    public async Task<string> Upload(IFormFile file, string serverPath)
    {
        Directory.CreateDirectory(serverPath);
        var fileName = $"{Guid.NewGuid():N}{Path.GetExtension(file.FileName)}";
        await using var stream = new FileStream(Path.Combine(serverPath, fileName), FileMode.CreateNew);
        await file.CopyToAsync(stream);
        return fileName;
    }

    public void Delete(string filePath)
    {
        if (File.Exists(filePath))
            File.Delete(filePath);
    }
}
