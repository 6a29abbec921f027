/*
 * Makes random strings of letters and digits with a cryptographic generator, each character drawn
 * from the 62-character set.
 */
using System.Security.Cryptography;

namespace Data.Utility.Helpers;

public static class GeneralHelper
{
    private const string Alphanumerics = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    public static string GenerateRandomAlphanumericString(int length)
        => RandomNumberGenerator.GetString(Alphanumerics, length);
}
