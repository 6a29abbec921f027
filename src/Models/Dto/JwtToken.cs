namespace Models.Dto;

public class JwtToken
{
}
