using System.Security.Cryptography;
using System.Text;

namespace Data.Utility.Helpers;

/// <summary>
/// AES-256-CBC with the program's key (setting <c>Encryption:Key</c>, set at the start; the AES key is its SHA-256).
/// A cipher text is the Base64 of the 16-byte IV followed by the encrypted UTF-8 text.
/// </summary>
public static class EncryptionHelper
{
    public static string Key { get; set; } = string.Empty;

    public static string Decrypt(string cipherText)
    {
        var bytes = Convert.FromBase64String(cipherText);
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(Key));
        var plain = aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16));
        return Encoding.UTF8.GetString(plain);
    }
}
