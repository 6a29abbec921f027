/*
 * Reads, creates and changes a user's timezone setting through the unit of work, mapping the
 * stored entity to a DTO on read.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Models.Dto;
using Models.DB;

namespace Data.Services.Implementation;

public class SettingService : BaseService, ISettingService
{

	public async Task<SettingsDto?> Get(string userId)
	{
		Settings? settings = await UnitOfWork.Settings
												 .Get(x => x.UserId.Equals(userId));

		return Mapper.Map<SettingsDto?>(settings);
	}

	public async Task<bool> Add(string timezone, string userId)
	{
        UnitOfWork.Settings.Add(new Settings { Timezone = timezone, UserId = userId });

		return await UnitOfWork.SaveChangesAsync();
	}

	public async Task<bool> Update(string timezone, string userId)
	{
		Settings? settings = await UnitOfWork.Settings
										 .Get(x => x.UserId.Equals(userId));

        // Update returns true without saving when the user has no settings row or the timezone is
        // unchanged, so true does not mean anything was written.
        if (settings is not null && !settings.Timezone.Equals(timezone))
        {
            settings.Timezone = timezone;

			return await UnitOfWork.SaveChangesAsync();
        }

		return true;
	}
}
