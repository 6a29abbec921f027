namespace Data.Utility.Constants;

/// <summary>The constants read through <c>using static Data.Utility.Constants.Constants;</c>.</summary>
public static class Constants
{
    public static class ClientApp
    {
        public const string URL = "http://localhost:3000";
        public const string SurveyPath = "/survey/";
    }

    public static class PageSize
    {
        public const int PostDisplayPerPage = 10;
        public const int MapDisplayPerPage = 10;
    }

    public static class RadiusMiles
    {
        public const int Ten = 10;
    }

    public enum SharingScopes
    {
        AddSpecificGroups = 1
    }
}
