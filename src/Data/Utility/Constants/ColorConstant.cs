namespace Data.Utility.Constants;

public static class ColorConstant
{
    /// <summary>The category colour shown for the tenant admin in referral lists.</summary>
    public const string AdminColor = "#000000";
}
