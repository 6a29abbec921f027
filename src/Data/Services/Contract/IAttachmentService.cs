/*
 * Contract for attachment records: add them, look them up by id or entity, delete them, and upload
 * form files under a server path. An upload can be tied to a user and organization and returns the
 * new record id.
 */
using Microsoft.AspNetCore.Http;
using Models.DB;
using Models.Dto;

namespace Data.Services.Contract;
public interface IAttachmentService
{
    Task<long> Add(Attachments model);
    Task<bool> Delete(long id);
    Task<AttachmentDto> GetByEntityId(string entityId);
    Task<long> UploadUserImg(IFormFile file, string serverPath, string userId = null, int organizationId = 0);
    Task<long> AddAttachment(IFormFile file, string serverPath, string userId = null, int organizationId = 0);
    Task DeleteAttachment(Attachments model, string serverPath);
    Task<Attachments> GetById(long id);
}
