using Data.Services.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    [Authorize]
    public class MessageHubService : Hub<IMessageHubClient>, IMessageHubService
    {
        private readonly IHubContext<MessageHubService, IMessageHubClient> _hubContext;

        public MessageHubService(IHubContext<MessageHubService, IMessageHubClient> hubContext)
        {
            _hubContext = hubContext;
        }

        private static readonly Dictionary<string, string> UserConnection
   = new Dictionary<string, string>();

        public async Task HandleClientRequest(string message)
        {
            var connectionIdList = UserConnection.Select(x => x.Value).ToArray();
            await this._hubContext.Clients.Clients(connectionIdList)
                .FromServer(string.Join(", ", connectionIdList));
        }
        public async Task SendNotification(string[] userIds, string message)
        {
            var connectionIdList = UserConnection.Where(x => userIds.Contains(x.Key)).Select(x => x.Value).ToArray();
            if (connectionIdList.Any())
            {
                await this._hubContext.Clients.Clients(connectionIdList)
                 .SendMsg(message);
            }
        }
        public async Task EntityAcceptInvitation(string[] userIds)
        {
            var connectionIdList = UserConnection.Where(x => userIds.Contains(x.Key)).Select(x => x.Value).ToArray();
            if (connectionIdList.Any())
            {
                await this._hubContext.Clients.Clients(connectionIdList)
                    .OnEntityAcceptInvitation(true);
            }
        }


        public async Task OnChangeRequestStatus(string[] userIds)
        {
            var connectionIdList = UserConnection.Where(x => userIds.Contains(x.Key)).Select(x => x.Value).ToArray();
            if (connectionIdList.Any())
            {
                await this._hubContext.Clients.Clients(connectionIdList)
                .OnChangeRequestStatus(true);
            }
        }


        public async Task TotalPendingRequests(string[] userIds, int message,int type)
        {
            var connectionIdList = UserConnection.Where(x => userIds.Contains(x.Key)).Select(x => x.Value).ToArray();
            if (connectionIdList.Any())
            {
                switch (type)
                {
                    case 0:
                        await this._hubContext.Clients.Clients(connectionIdList)
                    .TotalPendingRequests(message);
                        break;
                    case 1:
                        await this._hubContext.Clients.Clients(connectionIdList)
                   .TotalLocationPendingRequests(message);
                        break;

                    case 2:
                        await this._hubContext.Clients.Clients(connectionIdList)
                   .TotalCategoryPendingRequests(message);
                        break;
                    case 3:
                          await this._hubContext.Clients.Clients(connectionIdList)
                    .TotalOrganizationPendingRequests(message);
                        break;
                    case 4:
                        await this._hubContext.Clients.Clients(connectionIdList)
                   .TotalEntityPendingRequests(message);
                        break;

                    default:
                        break;
                }

            }
        }

        public override async Task OnConnectedAsync()
        {
            var userId = Context.UserIdentifier;

            var connectionId = Context.ConnectionId;
            UserConnection[userId] = connectionId;

            await base.OnConnectedAsync();
        }

        public override async Task OnDisconnectedAsync(Exception? exception)
        {
            var user = Context.UserIdentifier;
            if (UserConnection.ContainsKey(user))
            {
                UserConnection.Remove(user);
            }
            await base.OnDisconnectedAsync(exception);
        }

    }
}
