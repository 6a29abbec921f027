/*
 * Declares uploading a form file under a server path, which returns a string, and deleting by
 * path.
 */
using Microsoft.AspNetCore.Http;

namespace Data.Services.Contract;
public interface IFileService
{   
    Task<string> Upload(IFormFile file, string serverPath);
    void Delete(string filePath);
}
