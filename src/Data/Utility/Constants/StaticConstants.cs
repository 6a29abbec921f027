namespace Data.Utility.Constants;

/// <summary>The constants read through <c>using static Data.Utility.Constants.Constants;</c>.</summary>
public static class Constants
{
}
