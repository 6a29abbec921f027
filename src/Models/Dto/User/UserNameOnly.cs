namespace Models.Dto.User;

/// <summary>An entity's user id and display name, for drop-downs.</summary>
public class UserNameOnly
{
    public string? Id { get; set; }
    public string? Name { get; set; }
}
