/*
 * Manages a user's profile data through the unit of work and mapper inherited from BaseService. It
 * lists the selectable cover images, creates or updates a user's social links, and changes the
 * profile and cover images. Each write method looks rows up by user id, changes the entities and
 * finishes with one SaveChangesAsync call whose result it returns. Profile photos pass through the
 * injected file and attachment services before the user row changes. Configuration supplies the
 * ApiBaseUrl prefix used to build cover image paths.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.Extensions.Configuration;
using Models.Dto;
using Models.DB.Users;
using Models.VM;
using Data.Utility.Constants;

namespace Data.Services.Implementation
{
    public class ProfileService : BaseService, IProfileService
    {
        private readonly IFileService fileService;
        private readonly IAttachmentService attachmentService;
        private readonly IConfiguration configuration;

        public ProfileService(IFileService fileService, IAttachmentService attachmentService, IConfiguration configuration)
        {
            this.fileService = fileService;
            this.attachmentService = attachmentService;
            this.configuration = configuration;
        }

      
        public IEnumerable<CoverImagesWithType> GetAllCoverImages()
        {
            // The list is loaded once and filtered three times. This yields Gradient, Texture and
            // Solid groups in that fixed order. A group with no matching rows still appears with
            // an empty array, and an image of any other type appears in no group.
            var images = UnitOfWork.CoverImages.GetAll();
            var coverImages = new List<CoverImagesWithType>()
            {
                new CoverImagesWithType
                {
                    Images = images
                    .Where(x => x.ImageType.Equals("Gradient"))
                    .Select(x => new CoverImagesDto
                    {
                        Color  = x.Color,
                        Id = x.Id,
                        ImageType = x.ImageType,
                        Path = configuration["ApiBaseUrl"] + "/" + x.Path,
                    }).ToArray(),
                    ImageType = "Gradient"
                },
                new CoverImagesWithType
                {
                    Images = images
                    .Where(x => x.ImageType.Equals("Texture"))
                    .Select(x => new CoverImagesDto
                    {
                        Color  = x.Color,
                        Id = x.Id,
                        ImageType = x.ImageType,
                        Path = configuration["ApiBaseUrl"] + "/" + x.Path,
                    }).ToArray(),
                    ImageType = "Texture"
                },
                                new CoverImagesWithType
                {
                    Images = images
                    .Where(x => x.ImageType.Equals("Solid"))
                    .Select(x => new CoverImagesDto
                    {
                        Color  = x.Color,
                        Id = x.Id,
                        ImageType = x.ImageType,
                        Path = configuration["ApiBaseUrl"] + "/" + x.Path,
                    }).ToArray(),
                    ImageType = "Solid"
                },
            };
            return coverImages;
        }

       
        public async Task<bool> AddNUpdateSocialLinks(UserSocialLinksDto dto, string userId)
        {
            // A null result means the user has no links row yet, so one is mapped from the dto and
            // tied to the user. Otherwise the four link fields of the found row are overwritten in
            // place.
            var socialLinks = await UnitOfWork.UserSocialLinks.Get(x => x.UserId.Equals(userId));
            if (socialLinks == null)
            {
                var mapped = Mapper.Map<UserSocialLinks>(dto);
                mapped.UserId = userId;
                UnitOfWork.UserSocialLinks.Add(mapped);
            }
            else
            {
                socialLinks.WebLink = dto.WebLink;
                socialLinks.FacebookLink = dto.FacebookLink;
                socialLinks.TwitterLink = dto.TwitterLink;
                socialLinks.LinkedInLink = dto.LinkedInLink;
                UnitOfWork.UserSocialLinks.Update(socialLinks);
            }
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<bool> UpdateProfileImg(ProfileImgVM vm, string serverPath, string userId)
        {
            var user = await UnitOfWork.User.Get(x => x.Id.Equals(userId));
            if (user == null)
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }

            // The name returned by Upload is what both the attachment row and ProfileImage keep.
            // The upload and the attachment call both run before SaveChangesAsync.
            var fileName = await fileService.Upload(vm.Photo, Path.Combine(serverPath, "uploads"));
            await attachmentService.Add(new Models.DB.Attachments
            {
                Path = fileName,
                UserId = userId
            });
            user.ProfileImage = fileName;
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<bool> UpdateProfileCover(ProfileCoverVM vm , string userId)
        {
            var user = await UnitOfWork.User.Get(x => x.Id.Equals(userId));
            if (user == null)
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }
            // Both the user and the chosen cover must exist, or an exception is thrown before
            // anything changes.
            var cover = await UnitOfWork.CoverImages.Get(x => x.Id == vm.CoverPhoto);
            if (cover == null)
            {
                throw new Exception("Cover Image not found");
            }
            var updated = false;
            if (user.CoverImagesId != vm.CoverPhoto)
            {
                updated = true;
                user.CoverImagesId = vm.CoverPhoto;
            }
            // Saving happens only on a real change. If the user already has cover 5 and
            // vm.CoverPhoto is 5, updated stays false and true is returned without calling
            // SaveChangesAsync.
            return !updated || await UnitOfWork.SaveChangesAsync();
        }

    }
}
