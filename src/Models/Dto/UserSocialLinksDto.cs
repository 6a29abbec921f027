/*
 * Optional links: a website and Facebook, Twitter and LinkedIn profiles.
 */
namespace Models.Dto;

public class UserSocialLinksDto
{
    public string? WebLink { get; set; }
    public string? FacebookLink { get; set; }
    public string? TwitterLink { get; set; }
    public string? LinkedInLink { get; set; }
}
