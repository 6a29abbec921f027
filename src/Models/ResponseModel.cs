/*
 * A response envelope holding a status code, an optional title and untyped data.
 */
namespace Models;

public class ResponseModel
{
    public int StatusCode { get; set; }
    public string? Title { get; set; }
    public object? Data { get; set; }
}
