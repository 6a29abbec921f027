/*
 * Declares a user's profile changes: social links, a profile image saved under a server path, a
 * cover image, and a synchronous listing of cover images.
 */
using Microsoft.AspNetCore.Http;
using Models.Dto;
using Models.VM;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface IProfileService
    {
        Task<bool> AddNUpdateSocialLinks(UserSocialLinksDto dto, string userId);
        Task<bool> UpdateProfileImg(ProfileImgVM vm, string serverPath, string userId);
        IEnumerable<CoverImagesWithType> GetAllCoverImages();
        Task<bool> UpdateProfileCover(ProfileCoverVM vm, string userId);
    }
}
