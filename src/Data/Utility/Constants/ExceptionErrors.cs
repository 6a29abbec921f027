/*
 * Fixed messages for not-found and invalid-input failures, kept as constants so callers report
 * identical text.
 */
namespace Data.Utility.Constants;

public static class ExceptionErrors
{
    public const string UserNotFound = "User not found.";
    public const string DataNotFound = "Data not found.";
    public const string FileNotFound = "File not found.";
    public const string RequestNotFound = "Request not found.";
    public const string InvalidInputData = "Invalid input data.";
}
