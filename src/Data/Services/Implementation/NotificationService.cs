/*
 * Records notifications and serves a user's unseen ones, either as a page with TimeSent shifted to
 * the caller's timezone or by flagging them all seen. GetAll and MarkAllAsRead share one filter,
 * so the notifications listed are the ones that get marked.
 */
using Data.Services.Contract;
using Data.Services.BaseServices;
using Models;
using Models.Dto;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;

namespace Data.Services.Implementation;

public class NotificationService : BaseService, INotificationService
{
    public async Task<bool> Add(Models.DB.Notification model)
    {
        UnitOfWork.Notification.Add(model);

        return await UnitOfWork.SaveChangesAsync();
    }

    public async Task<SearchPage> GetAll(string? userId, string? timezone, SearchPage search)
    {
       
        // A notification counts for the user when it is unseen and either the user sent it with no
        // NotifyTo set, or the user is its NotifyToId.
        var all = UnitOfWork.Notification
        .GetQueryable(x => (!x.IsSeen) && (
        (x.NotifyBy != null && x.NotifyById.Equals(userId) && x.NotifyTo == null) ||
        (x.NotifyTo != null && x.NotifyToId.Equals(userId))
        ));





        // The page is fetched only when something matches; page 2 of size 20 skips 20 rows, newest
        // TimeSent first.
        var result = all.Any()
            ? await all
                .OrderByDescending(x => x.TimeSent)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync()
            : null;



        search.TotalCount = all.Count();
        search.TotalPages = (int)Math.Ceiling(search.TotalCount / (double)search.PageSize);
        search.HasNext = search.CurrentPage < search.TotalPages;
        search.HasPrevious = search.CurrentPage > 1;
        var data = Mapper.Map<List<NotificationDto>>(result);
        // Data is set only when the mapped list has items; otherwise the SearchPage keeps whatever
        // Data it already had.
        if (data?.Any() == true)
        {
            for (var i = 0; i < data.Count; i++)
            {
                data[i].TimeSent = TimeZoneConverter.ConvertToTimezone(data[i].TimeSent, timezone);
            }
            search.Data = data;
            return search;
        }
        return search;
    }


    public async Task<bool> MarkAllAsRead(string userId)
    {
        var all = UnitOfWork.Notification
    .GetQueryable(x => (!x.IsSeen && ( // Ensure only unseen notifications are retrieved
        (x.NotifyBy != null && x.NotifyById.Equals(userId) && x.NotifyTo == null) ||
        (x.NotifyTo != null && x.NotifyToId.Equals(userId))
    ))).ToArray();

        foreach (var item in all)
        {
            item.IsSeen = true;
        }


        return await UnitOfWork.SaveChangesAsync();
    }
}
