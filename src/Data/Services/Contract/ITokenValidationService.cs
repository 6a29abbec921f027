/*
 * Declares a synchronous check of whether a security token is on a blacklist.
 */
using Microsoft.IdentityModel.Tokens;

namespace Data.Services.Contract;
public interface ITokenValidationService
{
    bool IsTokenBlacklisted(SecurityToken jwtToken);
}
