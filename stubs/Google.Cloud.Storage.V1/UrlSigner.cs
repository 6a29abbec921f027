// Stand-in for Google.Cloud.Storage.V1.UrlSigner: Google Cloud Storage can't be reached from here.
// Signs "GET\n/{bucket}/{object}\n{query}" with the service account's RSA key (SHA-256) and puts the
// signature (hex), the signer, the signing time and the lifetime in seconds into the URL's query.
using System.Text;
using Google.Apis.Auth.OAuth2;

namespace Google.Cloud.Storage.V1;

public sealed class UrlSigner
{
    private readonly ServiceAccountCredential credential;

    private UrlSigner(ServiceAccountCredential credential) => this.credential = credential;

    public static UrlSigner FromServiceAccountCredential(ServiceAccountCredential credential)
        => new(credential ?? throw new ArgumentNullException(nameof(credential)));

    public Task<string> SignAsync(string bucket, string objectName, TimeSpan duration)
    {
        var resource = $"/{bucket}/{Uri.EscapeDataString(objectName).Replace("%2F", "/")}";
        var query = $"X-Goog-Algorithm=GOOG4-RSA-SHA256&X-Goog-Credential={Uri.EscapeDataString(credential.Id)}"
            + $"&X-Goog-Date={DateTime.UtcNow:yyyyMMdd'T'HHmmss'Z'}&X-Goog-Expires={(long)duration.TotalSeconds}";
        var signature = Convert.FromBase64String(credential.CreateSignature(Encoding.UTF8.GetBytes($"GET\n{resource}\n{query}")));
        return Task.FromResult($"https://storage.googleapis.com{resource}?{query}&X-Goog-Signature={Convert.ToHexStringLower(signature)}");
    }
}
