/*
 * Reads and writes user authentication data through the shared unit of work. It loads a user with
 * related data, saves two-factor settings, and stores, finds and removes refresh tokens. Each
 * write saves immediately.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Models.DB.Auth;
using Models.DB.Users;

namespace Data.Services.Implementation
{
    public class AuthService : BaseService, IAuthService
    {
        public async Task<User> GetUser(string userId)
        {
	        // Eager-loads tenant, settings, two-factor data and cover images in one query, giving
	        // null when no user has this id.
	        return await UnitOfWork.User.GetQueryable(x=>x.Id.Equals(userId)).Include(x=>x.Tenant).Include(x=>x.Settings).Include(x=>x.UserTwoFactorAuth).Include(x=>x.CoverImages).FirstOrDefaultAsync();
        }

        public async Task<long> AddOrUpdateTwoFactorAuth(UserTwoFactorAuth model)
        {
	        // A positive Id means an existing row to update; zero or less is added as new, and the
	        // Id is returned after the save.
	        if (model.Id > 0)
	        {
		        UnitOfWork.UserTwoFactorAuth.Update(model);
		        await UnitOfWork.SaveChangesAsync();
		        return model.Id;
	        }
	        else
	        {
		        UnitOfWork.UserTwoFactorAuth.Add(model);
		        await UnitOfWork.SaveChangesAsync();
		        return model.Id;
	        }
        }

        public async Task<long> AddRefreshToken(UserRefreshToken model)
        {
	        UnitOfWork.UserRefreshToken.Add(model);
	        await UnitOfWork.SaveChangesAsync();
	        return model.Id;

        }

        public async Task<UserRefreshToken> GetRefreshToken(Guid userId)
        {
	        return await UnitOfWork.UserRefreshToken.Get(x=>x.UserId.Equals(userId));
        }

        public async Task<bool> DeleteRefreshToken(UserRefreshToken model)
        {
	        UnitOfWork.UserRefreshToken.Delete(model);
	        return await UnitOfWork.SaveChangesAsync();
        }
    }
}
