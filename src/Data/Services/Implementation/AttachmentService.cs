/*
 * Stores attachment records through the shared unit of work and pairs them with files handled by
 * the injected file service. The upload methods hand the file to the file service first, then save
 * a record holding the returned path and, when given, the user id. Add supplies the new record's
 * id as the result. Deleting an attachment removes the file under the server path, then the
 * record.
 */
using System.Linq.Expressions;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.AspNetCore.Http;
using Models.DB;
using Models.Dto;

namespace Data.Services.Implementation;

public class AttachmentService(IFileService fileService) : BaseService, IAttachmentService
{
    private readonly IFileService fileService = fileService;

    public async Task<long> Add(Attachments model)
    {
	    UnitOfWork.Attachments.Add(model);
	    await UnitOfWork.SaveChangesAsync();
	    // The id is read after the save, so callers get whatever key the save assigned.
	    return model.Id;
    }

    public async Task<Attachments> GetById(long id)
    {
	    return await UnitOfWork.Attachments.Get(x => x.Id == id);
    }

    public async Task<AttachmentDto> GetByEntityId(string entityId)
    {
	    var data = await UnitOfWork.Attachments.Get(x => x.UserId.Equals(entityId));
	    return Mapper.Map<AttachmentDto>(data);
    }

    public async Task<bool> Delete(long id)
    {
	    var data = await UnitOfWork.Attachments.Get(x => x.Id == id);

	    // An unknown id returns false without saving anything.
	    if (data == null)
	    {
		    return false;
	    }

	    UnitOfWork.Attachments.Delete(data);
	    return await UnitOfWork.SaveChangesAsync();
    }


    public async Task<long> UploadUserImg(IFormFile file, string serverPath, string userId = null, int organizationId = 0)
    {
	    var path = await fileService.Upload(file, serverPath);
	    var img = new Attachments
	    {
		    Path = path
	    };

	    if (!string.IsNullOrEmpty(userId))
	    {
		    img.UserId = userId;
	    }

	    return await Add(img);
    }

    public async Task<long> AddAttachment(IFormFile file, string serverPath, string userId = null, int organizationId = 0)
    {
	    var path = await fileService.Upload(file, serverPath);
	    var img = new Attachments
	    {
		    Path = path
	    };

	    if (!string.IsNullOrEmpty(userId))
	    {
		    img.UserId = userId;
	    }

	    return await Add(img);
    }

    public async Task DeleteAttachment(Attachments model, string serverPath)
    {
	    if (model != null)
	    {
		    // The record's path is joined onto serverPath to find the file, which is deleted
		    // before the row; a null model does nothing.
		    fileService.Delete(Path.Combine(serverPath, model.Path));
		    await Delete(model.Id);
	    }
    }
}
