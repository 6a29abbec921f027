namespace Data.Utility.Helpers;
/// <summary>
/// Takes an image URL and returns the image content as a base64 string.
/// </summary>
public interface IImageConverter
{
    /// <summary>
    /// Want to convert so send base64string of image to client via email 
    /// </summary>
    Task<string> ConvertImageUrlToBase64(string imageUrl);
}
