/*
 * A user's first name, last name and e-mail, each optional.
 */
namespace Models.Dto.User;

public class UserBasicDetails
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
}
