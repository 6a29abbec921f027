/*
 * Declares Google Cloud Storage operations that mostly return a dynamic ExpandoObject instead of a
 * typed result, so callers read its members at runtime. GetSignedUrlAsync is the only member
 * returning a plain string, and its timeout defaults to 30 minutes. Delete and signed URLs default
 * to private storage, while rename and create default to non-public.
 */
using Microsoft.AspNetCore.Http;

namespace Data.Services.Contract;

public interface IGoogleCloudStorageService
{
    Task<System.Dynamic.ExpandoObject> DeleteFileAsync(string fileNameToDelete, bool isPrivate = true);
    Task<string> GetSignedUrlAsync(string fileNameToRead, bool isPrivate = true, int timeOutInMinutes = 30);
    Task<System.Dynamic.ExpandoObject> UploadBase64FileAsync(string base64String, string fileNameToSave);
    Task<System.Dynamic.ExpandoObject> DuplicateFileAsync(string sourceFileName, string destinationFileName);
    Task<System.Dynamic.ExpandoObject> UploadFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null);
    Task<System.Dynamic.ExpandoObject> UploadPublicFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null);
    Task<System.Dynamic.ExpandoObject> RenameObject(string filePath,string currentFileName, string newFileName, bool isPublic = false);
    Task<System.Dynamic.ExpandoObject> CreateObject(string filePath, IFormFile fileToUpload, string fileNameToSave, bool isPublic = false);
}
