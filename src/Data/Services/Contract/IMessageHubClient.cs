/*
 * Declares asynchronous callbacks that each carry a message string, a pending count for one
 * request kind, or a boolean flag.
 */
namespace Data.Services.Contract;

public interface IMessageHubClient
{
    Task FromServer(string message);
    Task SendMsg(string message);
    Task TotalPendingRequests(int count);
    Task TotalLocationPendingRequests(int count);
    Task TotalCategoryPendingRequests(int count);
    Task TotalEntityPendingRequests(int count);
    Task TotalOrganizationPendingRequests(int count);
    Task OnEntityAcceptInvitation(bool msg);
    Task OnChangeRequestStatus(bool msg);
}   
