/*
 * Declares pushes to a set of user ids: notifications, pending counts tagged with an int type, and
 * two event signals.
 */
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface IMessageHubService
    {
        Task SendNotification(string[] userIds, string message);
        Task TotalPendingRequests(string[] userIds, int count,int type);
        Task EntityAcceptInvitation(string[] userIds);
        Task OnChangeRequestStatus(string[] userIds);
    }
}
