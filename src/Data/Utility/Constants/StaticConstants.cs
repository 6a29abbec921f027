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

    /// <summary>What a team list's search term is matched against (<c>SearchPage.FilterBy</c>).</summary>
    public enum TeamFilterBy
    {
        Role = 1,
        Name = 2,
        Email = 3,
        Level = 4
    }

    /// <summary>The <c>User.Status</c> of an active user (<see cref="UserStatus.Active"/>).</summary>
    public static class ActiveStatus
    {
        public const int Active = (int)UserStatus.Active;
    }

    /// <summary>The parts of the program a role grants access to; <c>RoleAccess.AccessId</c> is an <c>Id</c> here.</summary>
    public static class RoleAccesses
    {
        public record Access(int Id, string Name);

        public static readonly List<Access> RoleAccessList =
        [
            new(1, "Dashboard"),
            new(2, "Network"),
            new(3, "Customers"),
            new(4, "Inbound Referrals"),
            new(5, "Outbound Referrals"),
            new(6, "Categories"),
            new(7, "Locations"),
            new(8, "Team"),
            new(9, "Roles"),
            new(10, "Custom Fields"),
            new(11, "Surveys"),
            new(12, "Reports")
        ];
    }
}
