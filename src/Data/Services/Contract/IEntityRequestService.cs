/*
 * Declares the entity request workflow. Adding a request passes its view model as an untyped
 * object alongside an int request type. Requests are listed and counted by type and status, and
 * status changes accept optional note ids. Get is overloaded on a long or an int request id, and
 * only the long form is asynchronous.
 */
using Models;
using Models.DB;
using Models.Dto;

namespace Data.Services.Contract;
public interface IEntityRequestService
{
    // Get
    Task<RequestDto> Get(long requestId);
    EntityRequestDto Get(int requestId, string userId, string roleName, string timezone, bool isEntity);
    (int, int, int) GetKPIs(int requestType, string userId, string roleName);
    // Vm to Add
    Task<bool> Add(object vm, long userEntityId, int requestType);

    SearchPage GetAll(int requestType, string userId, string roleName, string timezone, int status, bool isEntity, SearchPage search);
    Task<EntityRequest> ChangeStatus(long requestId, int status, string userId, long? noteId = null, long? rejectionNoteId = null);
    Task<string> CheckAndGetEntityId(int requestId, string userId);
    Task<bool> UpdateIsAddedStatus(int requestId, string userId);
    int GetTotalPendingRequest(string userId, bool isEntity);
    int GetTotalPendingRequest(string userId, bool isEntity, int requestType);
}
