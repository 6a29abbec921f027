namespace Data.Utility.Helpers;

public static class TimeZoneConverter
{
    /// <summary>Converts a UTC time to the given IANA (or Windows) time zone; an empty or unknown zone leaves it as it is.</summary>
    public static DateTime ConvertToTimezone(DateTime utcTime, string? timezone)
    {
        if (string.IsNullOrWhiteSpace(timezone) || !TimeZoneInfo.TryFindSystemTimeZoneById(timezone, out var zone))
            return utcTime;
        return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc), zone);
    }
}
