/*
 * Google Cloud Storage settings: an auth file path and two bucket names, one of them public.
 */
namespace Models.Dto;

public class GCSConfigOptions
{
    public string GCPStorageAuthFile { get; set; }
    public string GoogleCloudStorageBucketName { get; set; }
    public string GoogleCloudStoragePublicBucketName { get; set; }
}
