// Stand-in for Google.Cloud.Storage.V1.StorageClient: Google Cloud Storage can't be reached from here.
// Each bucket is a folder under StorageClient.Folder and each object a file in it (a name with '/' makes subfolders).
// Only the members GoogleCloudStorageService calls; a missing object is a GoogleApiException with 404, as the service expects.
using System.Net;
using Google.Apis.Auth.OAuth2;
using Object = Google.Apis.Storage.v1.Data.Object;

namespace Google.Cloud.Storage.V1;

public sealed class StorageClient : IDisposable
{
    /// <summary>The folder the buckets are kept under (the start sets it from its settings).</summary>
    public static string Folder { get; set; } = "storage";

    private StorageClient()
    {
    }

    /// <summary>The credential authorizes calls to the real service; the folders need none.</summary>
    public static StorageClient Create(GoogleCredential credential) => new();

    public Task<Object> UploadObjectAsync(string bucket, string objectName, string contentType, Stream source)
        => UploadObjectAsync(new Object { Bucket = bucket, Name = objectName, ContentType = contentType }, source);

    public async Task<Object> UploadObjectAsync(Object destination, Stream source)
    {
        var path = PathOf(destination.Bucket, destination.Name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await using (var file = File.Create(path))
        {
            await source.CopyToAsync(file);
        }
        return Describe(destination.Bucket, destination.Name, destination.ContentType);
    }

    public Task<Object> GetObjectAsync(string bucket, string objectName)
        => Task.FromResult(Describe(bucket, objectName, null));

    public Task<Object> CopyObjectAsync(string sourceBucket, string sourceObjectName, string destinationBucket, string destinationObjectName)
    {
        var source = ExistingPath(sourceBucket, sourceObjectName);
        var destination = PathOf(destinationBucket, destinationObjectName);
        Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
        File.Copy(source, destination, overwrite: true);
        return Task.FromResult(Describe(destinationBucket, destinationObjectName, null));
    }

    public Task DeleteObjectAsync(string bucket, string objectName)
    {
        File.Delete(ExistingPath(bucket, objectName));
        return Task.CompletedTask;
    }

    public void Dispose()
    {
    }

    private static string PathOf(string bucket, string objectName)
        => Path.GetFullPath(Path.Combine(Folder, bucket, objectName));

    private static string ExistingPath(string bucket, string objectName)
    {
        var path = PathOf(bucket, objectName);
        if (!File.Exists(path))
        {
            throw new GoogleApiException("storage", $"No such object: {bucket}/{objectName}") { HttpStatusCode = HttpStatusCode.NotFound };
        }
        return path;
    }

    private static Object Describe(string bucket, string objectName, string? contentType)
    {
        var path = ExistingPath(bucket, objectName);
        return new Object
        {
            Bucket = bucket,
            Name = objectName,
            ContentType = contentType,
            Size = (ulong)new FileInfo(path).Length,
            MediaLink = new Uri(path).AbsoluteUri
        };
    }
}
