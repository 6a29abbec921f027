/*
 * Declares creating a JWT string from token data and adding a token to a block list.
 */
using Models.Dto;

namespace Data.Services.Contract;

public interface IJwtService
{
    string GenerateJwtToken(JwtToken jwtToken);
    Task AddBlockList(string token);
}
