namespace Models.Dto;

public class UserSocialLinksDto
{
}
