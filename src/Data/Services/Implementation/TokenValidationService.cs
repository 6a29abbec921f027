/*
 * Checks whether a security token is in the token blacklist by querying the database context
 * directly instead of going through the unit of work.
 */
using Database;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.IdentityModel.Tokens;

namespace Data.Services.Implementation;
public class TokenValidationService : BaseService, ITokenValidationService
{
    private readonly ApplicationDbContext applicationDbContext;

    public TokenValidationService(ApplicationDbContext applicationDbContext)
    {
        this.applicationDbContext = applicationDbContext;
    }


    public bool IsTokenBlacklisted(SecurityToken jwtToken)
    {

        // Compares the token's ToString() text with the stored Token column.
        return applicationDbContext.TokenBlacklists.Any(tb => tb.Token == jwtToken.ToString());
    }
}
