/*
 * Contract for authentication persistence: storing, fetching and deleting a user's refresh token,
 * saving two-factor settings, and loading a user by id.
 */
using Models.DB.Auth;
using Models.DB.Users;

namespace Data.Services.Contract;
public interface IAuthService
{
    Task<long> AddRefreshToken(UserRefreshToken dto);
    Task<long> AddOrUpdateTwoFactorAuth(UserTwoFactorAuth model);
    Task<UserRefreshToken> GetRefreshToken(Guid userId);
    Task<bool> DeleteRefreshToken(UserRefreshToken model);
    Task<User> GetUser(string userId);
}
