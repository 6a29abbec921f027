/*
 * Declares reading, adding and updating a user's timezone setting.
 */
using Models.Dto;
using Models.VM;

namespace Data.Services.Contract;

public interface ISettingService
{
    Task<SettingsDto> Get(string userId);
    Task<bool> Add(string timezone, string userId);
    Task<bool> Update(string timezone, string userId);
}
