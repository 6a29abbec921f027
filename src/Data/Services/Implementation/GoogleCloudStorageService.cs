/*
 * Wraps Google Cloud Storage operations (upload, delete, copy, rename and signed URLs) over two
 * buckets named in the options, one used as private and one as public. The constructor loads a
 * single credential from the configured auth file, and every method builds its own short-lived
 * StorageClient from it. Most methods report results through a dynamic ExpandoObject carrying a
 * status code, message and often a URL rather than throwing. The exceptions are GetSignedUrlAsync,
 * which returns the URL string and throws on failure, and UploadFileAsync, which throws on
 * failure. Callers must read Status from some methods and StatusCode from others.
 */
using System.Dynamic;
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Storage.V1;
using Data.Services.Contract;
using Microsoft.AspNetCore.Http;
using Google.Apis.Storage.v1.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Models.Dto;
using Microsoft.Extensions.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Data.Utility.Helpers;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Each public method chooses its target bucket from the options, using the private bucket
    /// unless a public flag says otherwise. Copy, base64 upload and UploadFileAsync always use the
    /// private bucket.
    /// </summary>
    public class GoogleCloudStorageService : IGoogleCloudStorageService
    {
        /// <summary>
        /// Supplies the private and public bucket names and the path of the credential file; read
        /// once from IOptions at construction.
        /// </summary>
        private readonly GCSConfigOptions _options;
        /// <summary>
        /// Read only in the constructor, to compare its environment name with the
        /// ASPNETCORE_ENVIRONMENT variable.
        /// </summary>
        private readonly IHostingEnvironment hostingEnvironment;
        private readonly ILogger<GoogleCloudStorageService> _logger;
        private readonly MimeTypeResolver mimeTypeResolver;
        /// <summary>
        /// Loaded once and shared by every operation; GetSignedUrlAsync also reads its underlying
        /// credential to sign URLs.
        /// </summary>
        private readonly GoogleCredential _googleCredential;

        public GoogleCloudStorageService(
            IOptions<GCSConfigOptions> options,
            IHostingEnvironment hostingEnvironment,
            ILogger<GoogleCloudStorageService> logger,
             MimeTypeResolver mimeTypeResolver)
        {
            _options = options.Value;
            this.hostingEnvironment = hostingEnvironment;
            _logger = logger;
            this.mimeTypeResolver = mimeTypeResolver;
           
            try
            {
                // Both branches load the credential from the same configured file, so the
                // environment comparison does not change the result.
                if (Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") == hostingEnvironment.EnvironmentName)
                {
                    _googleCredential = GoogleCredential.FromFile(_options.GCPStorageAuthFile);

                }
                else
                {
                    _googleCredential = GoogleCredential.FromFile(_options.GCPStorageAuthFile);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown with its original stack, so the service
                // cannot be built without a readable credential file.
                _logger.LogError(ex.Message??"");
                throw ;
            }
        }

        public async Task<ExpandoObject> DeleteFileAsync(string fileNameToDelete, bool isPrivate = true)
        {
            // On success the result holds Status 200 and a Message; on any failure only Status 500
            // is set, with no Message.
            dynamic response = new ExpandoObject();
            try
            {
                // The client is created per call and disposed when the block ends, so no
                // connection state is kept between calls.
                using (var storageClient = StorageClient.Create(_googleCredential))
                {
                    // isPrivate defaults to true, so callers must pass false to delete from the
                    // public bucket.
                    if (isPrivate)
                    {
                        await storageClient.DeleteObjectAsync(_options.GoogleCloudStorageBucketName, fileNameToDelete);
                    }
                    else
                    {
                        await storageClient.DeleteObjectAsync(_options.GoogleCloudStoragePublicBucketName, fileNameToDelete);
                    }
                }

                _logger.LogInformation($"File {fileNameToDelete} deleted");
                response.Status = 200;
                response.Message = $"File {fileNameToDelete} deleted.";
                return response;

            }
            catch (Exception ex)
            {
                _logger.LogError($"Error occurred while deleting file {fileNameToDelete}: {ex.Message}");
                response.Status = 500;
                return response;
            }
        }

        /// <remarks>
        /// For production use an appropriate timeout.
        /// </remarks>
        public async Task<string> GetSignedUrlAsync(string fileNameToRead, bool isPrivate = true, int timeOutInMinutes = 30)
        {

            try
            {
                // The as cast yields null when the loaded credential is not a service account
                // credential.
                var urlSigner = UrlSigner.FromServiceAccountCredential(_googleCredential.UnderlyingCredential as ServiceAccountCredential);

                string bucketName = isPrivate ? _options.GoogleCloudStorageBucketName : _options.GoogleCloudStoragePublicBucketName;

                // The link expires timeOutInMinutes after signing; with the default of 30, a URL
                // signed now stops working half an hour later.
                var url = await urlSigner.SignAsync(bucketName, fileNameToRead, TimeSpan.FromMinutes(timeOutInMinutes));

                _logger.LogInformation($"Signed url obtained for file {fileNameToRead}");
                return url.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error occured while obtaining signed url for file {fileNameToRead}: {ex.Message}");
                // Only the message of the caught exception is carried into the new Exception; the
                // original is not attached as its inner exception.
                throw new Exception($"Error occured while obtaining signed url for file {fileNameToRead}: {ex.Message}");
            }
        }

        public async Task<ExpandoObject> DuplicateFileAsync(string sourceFileName, string destinationFileName)
        {
            dynamic response = new ExpandoObject();
            try
            {
                // Source and destination are both in the private bucket, so this cannot copy to or
                // from the public bucket.
                using (var storageClient = StorageClient.Create(_googleCredential))
                {
                    var newObject = await storageClient.CopyObjectAsync(
                        _options.GoogleCloudStorageBucketName, sourceFileName,
                        _options.GoogleCloudStorageBucketName, destinationFileName);

                    _logger.LogInformation($"File {sourceFileName} duplicated to {destinationFileName}");
                    response.Status = 200;
                    response.Message = $"File {sourceFileName} duplicated to {destinationFileName}.";
                    // Url is the MediaLink of the new copy, not a signed or public URL.
                    response.Url = newObject.MediaLink;
                    return response;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error occurred while duplicating file {sourceFileName}: {ex.Message}");
                response.Status = 500;
                response.Message = $"Error occurred while duplicating file {sourceFileName}: {ex.Message}";
                return response;
            }
        }

        /// <summary>
        /// Unlike the other upload methods, a failure here is rethrown as a new Exception instead
        /// of being returned as a status object.
        /// </summary>
        public async Task<ExpandoObject> UploadFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null)
        {
            dynamic response = new ExpandoObject();
            try
            {
                _logger.LogInformation($"Uploading: file {fileNameToSave} to storage {_options.GoogleCloudStorageBucketName}");

                using (var memoryStream = new MemoryStream())
                {
                    // Buffering the whole form file in memory lets the upload read from a seekable
                    // stream.
                    await fileToUpload.CopyToAsync(memoryStream);
                    // CopyToAsync leaves the position at the end, and uploading without rewinding
                    // would send no bytes.
                    memoryStream.Position = 0;

                    using (var storageClient = StorageClient.Create(_googleCredential))
                    {
                        Google.Apis.Storage.v1.Data.Object storageObject;
                        // An explicit contentType overrides the type the browser reported for the
                        // form file.
                        if (contentType != null)
                        {
                            storageObject = await storageClient.UploadObjectAsync(_options.GoogleCloudStorageBucketName, fileNameToSave, contentType, memoryStream);
                        }
                        else
                        {
                            storageObject = await storageClient.UploadObjectAsync(_options.GoogleCloudStorageBucketName, fileNameToSave, fileToUpload.ContentType, memoryStream);
                        }

                        _logger.LogInformation($"Uploaded: file {fileNameToSave} to storage {_options.GoogleCloudStorageBucketName}");

                        response.Status = 200;
                        response.Message = "File uploaded successfully.";
                        // MediaLink is the API download link of the stored object.
                        response.Url = storageObject.MediaLink;
                        return response;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError($"Error while uploading file {fileNameToSave}: {ex.Message}");
                throw new Exception($"Error while uploading file {fileNameToSave}: {ex.Message}");
            }
        }

        public async Task<ExpandoObject> UploadPublicFileAsync(IFormFile fileToUpload, string fileNameToSave, string contentType = null)
        {
            dynamic response = new ExpandoObject();
            try
            {
                _logger.LogInformation($"Uploading: file {fileNameToSave} to storage {_options.GoogleCloudStoragePublicBucketName}");

                using (var memoryStream = new MemoryStream())
                {
                    // Copy file content to memory stream
                    await fileToUpload.CopyToAsync(memoryStream);
                    memoryStream.Position = 0; // Reset stream position before upload

                    using (var storageClient = StorageClient.Create(_googleCredential))
                    {
                        // Create the object in the public bucket
                        var storageObject = new Google.Apis.Storage.v1.Data.Object
                        {
                            Bucket = _options.GoogleCloudStoragePublicBucketName,
                            Name = fileNameToSave,
                            ContentType = contentType ?? fileToUpload.ContentType,
                        };

                        // Upload the file
                        await storageClient.UploadObjectAsync(
                            storageObject,
                            memoryStream
                        );

                        _logger.LogInformation($"Uploaded: file {fileNameToSave} to storage {_options.GoogleCloudStoragePublicBucketName}");

                        response.Status = 200;
                        response.Message = "File uploaded successfully.";
                        response.Url = $"https://storage.googleapis.com/{_options.GoogleCloudStoragePublicBucketName}/{fileNameToSave}";
                        return response;
                    }
                }
            }
            catch (Google.GoogleApiException ex)
            {
                _logger.LogError($"Google API Error while uploading file {fileNameToSave}: {ex.Message}");
                response.Status = 500;
                response.Message = $"Google API Error while uploading file {fileNameToSave}: {ex.Message}";
               
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error while uploading file {fileNameToSave}: {ex.Message}");
                response.Status = 500;
                response.Message = $"Error while uploading file {fileNameToSave}: {ex.Message}";
            }
            // Reached only after one of the catch blocks, because the success path returns inside
            // the try.
            return response;
        }

        /// <summary>
        /// Storage has no rename operation, so the object is copied under the new name and the old
        /// one is then deleted. The result uses StatusCode, not Status.
        /// </summary>
        public async Task<ExpandoObject> RenameObject(string filePath, string currentFileName, string newFileName, bool isPublic = false)
        {
             dynamic response = new ExpandoObject();
            string bucketName = isPublic ? _options.GoogleCloudStoragePublicBucketName : _options.GoogleCloudStorageBucketName;
            // An empty or null filePath adds no slash: with filePath "docs" and currentFileName
            // "a.txt" the name is "docs/a.txt", and with filePath "" it is just "a.txt".
            string currentObjectName = filePath + (!string.IsNullOrEmpty(filePath) ? "/" : "") + currentFileName;
            string newObjectName = filePath + (!string.IsNullOrEmpty(filePath) ? "/" : "") + newFileName;
            try
            {
                using (var storageClient = StorageClient.Create(_googleCredential))
                {
                    _logger.LogInformation($"Renaming: {currentObjectName} to {newObjectName}");
                    // Copying first means the source is deleted only after the copy call has
                    // returned without error.
                    await storageClient.CopyObjectAsync(bucketName, currentObjectName, bucketName, newObjectName);
                    await storageClient.DeleteObjectAsync(bucketName, currentObjectName);

                    // The new object is fetched again only to read its MediaLink, which is used
                    // when the bucket is private.
                    var storageObject = await storageClient.GetObjectAsync(bucketName, newObjectName);

                    // Public objects get the storage.googleapis.com URL built from bucket and
                    // name; private objects get the API MediaLink.
                    string objectUrl = isPublic
                        ? $"https://storage.googleapis.com/{bucketName}/{newObjectName}"
                        : storageObject.MediaLink;
                    _logger.LogInformation($"Renamed: {currentObjectName} to {newObjectName}");
                    response.StatusCode = 200;
                    response.Message = $"File renamed successfully.";
                    response.Url = objectUrl;
                    response.NewFileName = newFileName;
                    return response;
                }
            }
            catch (Google.GoogleApiException ex) when (ex.HttpStatusCode == System.Net.HttpStatusCode.NotFound)
            {
                _logger.LogError($"File not found: {currentObjectName}");
                response.StatusCode = 404;
                response.Message = $"File not found: {currentFileName}";
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error renaming file {currentObjectName}: {ex.Message}");
                response.StatusCode = 500;
                response.Message = $"Error renaming file: {ex.Message}";
            }
            return response;
        }
        public async Task<ExpandoObject> CreateObject(string filePath, IFormFile fileToUpload, string fileNameToSave, bool isPublic = false)
        {
            // The folder prefix is joined the same way as in RenameObject, and the combined name
            // is also what the log and error messages show.
            fileNameToSave= filePath+ (!string.IsNullOrEmpty(filePath) ? "/" : "")+fileNameToSave;
            dynamic response = new ExpandoObject();
            string bucketName="";
            // isPublic defaults to false, so uploads go to the private bucket unless the caller
            // asks otherwise.
            if(isPublic)
            {
                bucketName = _options.GoogleCloudStoragePublicBucketName;
            }
            else
            {
                bucketName = _options.GoogleCloudStorageBucketName;
            }
            try
            {
                // The logged bucket is always the private bucket name, even when isPublic sends
                // the file to the public bucket.
                _logger.LogInformation($"Uploading: file {fileNameToSave} to storage {_options.GoogleCloudStorageBucketName}");

                using (var storageClient = StorageClient.Create(_googleCredential))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        await fileToUpload.CopyToAsync(memoryStream);

                        // A new stream over the copied bytes starts at position zero, so no rewind
                        // is needed before uploading.
                        using var uploadStream = new MemoryStream(memoryStream.ToArray());
                        // The content type always comes from the form file; this method takes no
                        // override.
                        var storageObject = await storageClient.UploadObjectAsync(bucketName, fileNameToSave, fileToUpload.ContentType, uploadStream);
                        
                        _logger.LogInformation($"Uploaded: file {fileNameToSave} to storage {_options.GoogleCloudStorageBucketName}");

                        // Like RenameObject, the result uses StatusCode rather than Status.
                        response.StatusCode = 200;
                        response.Message = "File uploaded successfully.";
                        response.Url = storageObject.MediaLink;
                        return response;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError($"Error while uploading file {fileNameToSave}: {ex.Message}");
                // The failure is written to the console as well as the logger.
                Console.WriteLine($"Error while uploading file {fileNameToSave}: {ex.Message}");
                response.StatusCode = 500;
                response.Message = $"Error while uploading file {fileNameToSave}: {ex.Message}";
                return response;
            }
        }
        /// <summary>
        /// Uploads a file to Google Cloud Storage from a base64 string.
        /// </summary>
        /// <param name="base64String">The file content as a base64 encoded string (without the data URI prefix).</param>
        /// <param name="fileNameToSave">The full object path and name to save in the bucket.</param>
        /// <returns>An ExpandoObject containing the upload result (Status, Message, Url).</returns>
        public async Task<ExpandoObject> UploadBase64FileAsync(string base64String, string fileNameToSave)
        {
            dynamic response = new ExpandoObject();
            try
            {
                
                // Input that is not valid base64, such as a string that still carries a data URI
                // prefix, throws FormatException here and is returned as Status 400.
                var fileBytes = Convert.FromBase64String(base64String);

                
                using (var memoryStream = new MemoryStream(fileBytes))
                {
                    // Path.GetExtension returns the extension with its dot, so "files/report.pdf"
                    // passes ".pdf" to the resolver.
                    var contentType = mimeTypeResolver.GetMimeType(Path.GetExtension(fileNameToSave));
                    using (var storageClient = StorageClient.Create(_googleCredential))
                    {
                        // The upload always targets the private bucket, whatever the file name or
                        // type.
                        var storageObject = await storageClient.UploadObjectAsync(
                            _options.GoogleCloudStorageBucketName,
                            fileNameToSave,
                            contentType,
                            memoryStream
                        );
                        _logger.LogInformation($"Uploaded: file {fileNameToSave} to storage {_options.GoogleCloudStorageBucketName}");

                        response.Status = 200;
                        response.Message = "File uploaded successfully.";
                        response.Url = storageObject.MediaLink;
                        return response;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error while uploading file {fileNameToSave}: {ex.Message}");
                // Every failure here, including storage errors as well as bad base64, is reported
                // as 400 rather than 500.
                response.Status = 400;
                response.Message = $"Error while uploading file {fileNameToSave}: {ex.Message}";
                return response;
            }
        }
    }
}
