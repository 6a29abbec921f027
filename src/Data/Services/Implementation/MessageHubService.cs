/*
 * A SignalR hub that keeps a process-wide map from connection id to user id and pushes
 * notifications to a given set of users. OnConnectedAsync and OnDisconnectedAsync keep the map
 * current. The send methods pick the connections whose user is in the given list and call one
 * client method on them through the injected hub context. SignalR creates a new hub instance for
 * each invocation, so the map is static, and the hub context lets server code call these methods
 * from outside a hub call.
 */
using Data.Services.Contract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    /// <summary>
    /// Only authenticated users may connect, so each connection has a user for the map.
    /// </summary>
    [Authorize]
    public class MessageHubService : Hub<IMessageHubClient>, IMessageHubService
    {
        private readonly IHubContext<MessageHubService, IMessageHubClient> _hubContext;

        public MessageHubService(IHubContext<MessageHubService, IMessageHubClient> hubContext)
        {
            _hubContext = hubContext;
        }

        // Connection id to user id: a user may have several connections open at once.
        private static readonly ConcurrentDictionary<string, string> UserConnection
   = new ConcurrentDictionary<string, string>();

        public async Task HandleClientRequest(string message)
        {
            // Sends to every tracked connection, whatever the user, the comma-joined list of all
            // tracked connection ids.
            var connectionIdList = UserConnection.Select(x => x.Key).ToArray();
            await this._hubContext.Clients.Clients(connectionIdList)
                .FromServer(string.Join(", ", connectionIdList));
        }
        public async Task SendNotification(string[] userIds, string message)
        {
            // Users with no open connection are skipped; if none of the given users is connected,
            // nothing is sent.
            var connectionIdList = UserConnection.Where(x => userIds.Contains(x.Value)).Select(x => x.Key).ToArray();
            if (connectionIdList.Any())
            {
                await this._hubContext.Clients.Clients(connectionIdList)
                 .SendMsg(message);
            }
        }
        public async Task EntityAcceptInvitation(string[] userIds)
        {
            var connectionIdList = UserConnection.Where(x => userIds.Contains(x.Value)).Select(x => x.Key).ToArray();
            if (connectionIdList.Any())
            {
                await this._hubContext.Clients.Clients(connectionIdList)
                    .OnEntityAcceptInvitation(true);
            }
        }


        public async Task OnChangeRequestStatus(string[] userIds)
        {
            var connectionIdList = UserConnection.Where(x => userIds.Contains(x.Value)).Select(x => x.Key).ToArray();
            if (connectionIdList.Any())
            {
                await this._hubContext.Clients.Clients(connectionIdList)
                .OnChangeRequestStatus(true);
            }
        }


        public async Task TotalPendingRequests(string[] userIds, int count,int type)
        {
            // type picks the counter: 0 general, 1 location, 2 category, 3 organization, 4 entity;
            // any other value sends nothing.
            var connectionIdList = UserConnection.Where(x => userIds.Contains(x.Value)).Select(x => x.Key).ToArray();
            if (connectionIdList.Any())
            {
                switch (type)
                {
                    case 0:
                        await this._hubContext.Clients.Clients(connectionIdList)
                    .TotalPendingRequests(count);
                        break;
                    case 1:
                        await this._hubContext.Clients.Clients(connectionIdList)
                   .TotalLocationPendingRequests(count);
                        break;

                    case 2:
                        await this._hubContext.Clients.Clients(connectionIdList)
                   .TotalCategoryPendingRequests(count);
                        break;
                    case 3:
                          await this._hubContext.Clients.Clients(connectionIdList)
                    .TotalOrganizationPendingRequests(count);
                        break;
                    case 4:
                        await this._hubContext.Clients.Clients(connectionIdList)
                   .TotalEntityPendingRequests(count);
                        break;

                    default:
                        break;
                }

            }
        }

        public override async Task OnConnectedAsync()
        {
            // By default SignalR takes the user identifier from the NameIdentifier claim, which
            // the issued JWTs set to the user id.
            var userId = Context.UserIdentifier;

            var connectionId = Context.ConnectionId;
            // The indexer adds or overwrites, so a repeated connection id keeps one entry.
            UserConnection[connectionId] = userId;

            await base.OnConnectedAsync();
        }

        public override async Task OnDisconnectedAsync(Exception? exception)
        {
            var connectionId = Context.ConnectionId;
            // TryRemove does nothing for an id that is not tracked, so a disconnect with no
            // matching connect does no harm.
            UserConnection.TryRemove(connectionId, out _);
            await base.OnDisconnectedAsync(exception);
        }

    }
}
