/*
 * Records trail entries for customers and reads them back as a paged list converted to the
 * caller's timezone and grouped under relative date labels. Get filters by customer and trail
 * types, limits non-admins to entries they referred, and orders newest first. It then fills the
 * SearchPage paging fields, maps the page to TrailDto, converts times and groups them under labels
 * such as Today or This Month. CheckCustomer allows access when the user owns the customer or had
 * it referred to them.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Constants;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB.Customers;
using Models.Dto.Clients;

namespace Data.Services.Implementation;
public class TrailService(IEntityService entityService) : BaseService, ITrailService
{
    private readonly IEntityService entityService = entityService;

    public async Task<bool> Add(Trail trail)
    {
        UnitOfWork.Trail.Add(trail);
        return await UnitOfWork.SaveChangesAsync();
    }

    public async Task<SearchPage> Get(Guid customerId, TrailTypes[] trailTypes, bool isAdmin, SearchPage search, string userId, string timezone)
    {
        // Enum values are cast to int to match the stored Type column.
        var trailTypeIds = (from n in trailTypes select (int)n).ToList();
        var query = UnitOfWork.Trail
            .GetQueryable(x=> trailTypeIds.Contains(x.Type) && x.CustomerId.Equals(customerId))
            .Include(x=>x.ReferBy)
            .Include(x=>x.ReferTo)
            .Include(x=>x.Customer)
            .AsQueryable();

        // When nothing matches before the admin filter, the SearchPage is returned unchanged, with
        // no counts or data set.
        if(!query.Any())
            return search;

        if (!isAdmin)
            query = query.Where(x => x.ReferById != null && x.ReferById.Equals(userId));

        // Pages are 1-based: page 3 with size 10 skips 20 rows and takes the next 10.
        var data = await query.OrderByDescending(x => x.Created_at)
            .Skip((search.CurrentPage - 1) * search.PageSize)
            .Take(search.PageSize)
            .ToListAsync();

        // The count covers all filtered rows, not just this page; 25 rows at size 10 gives 3
        // pages, so page 3 has no next page but has a previous one.
        search.TotalCount = query.Count();
        search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
        search.HasNext = search.CurrentPage < search.TotalPages;
        search.HasPrevious = search.CurrentPage > 1;

        var result = Mapper.Map<List<TrailDto>>(data);

        foreach (var trail in result)
        {
            trail.Created_at = TimeZoneConverter.ConvertToTimezone(trail.Created_at, timezone);
            if (trail.Date.HasValue)
                trail.Date = TimeZoneConverter.ConvertToTimezone(trail.Date.Value, timezone);
        }
        
        // Grouping uses the converted Created_at, so labels follow the caller's local dates.
        var grouped = result
            .GroupBy(x => GetRelativeDateLabel(x.Created_at, timezone))
            .Where(g => g.Any())
            .ToDictionary(g => g.Key, g => g.ToList());
        search.Data = grouped;
        return search;
    }

    /// <summary>
    /// Checks run from nearest to oldest: today, yesterday, the last seven days, the same calendar
    /// month, and otherwise the abbreviated month with a two-digit year. The week check comes
    /// first, so with today as the 3rd, a date six days earlier lies in the previous month yet is
    /// labelled This Week.
    /// </summary>
    private string GetRelativeDateLabel(DateTime createdAt, string timezone)
    {
        // Today is taken in the caller's timezone so it matches the already converted createdAt.
        var today = TimeZoneConverter.ConvertToTimezone(DateTime.UtcNow, timezone).Date;
        var date = createdAt.Date;

        if (date == today)
            return "Today";

        if (date == today.AddDays(-1))
            return "Yesterday";

        if (date >= today.AddDays(-7))
            return "This Week";

        if (date.Month == today.Month && date.Year == today.Year)
            return "This Month";

        return date.ToString("MMM, yy");
    }

    public bool CheckCustomer(Guid customerId, string userId)
    {
        if (UnitOfWork.Client.Any(x => x.Id.Equals(customerId) && x.UserId.Equals(userId)))
            return true;

        // A referral grants access only when the user is on the ReferTo side; being ReferBy alone
        // does not count.
        if (UnitOfWork.Trail.Any(x => x.CustomerId.Equals(customerId) && x.ReferToId != null && x.ReferToId.Equals(userId)))
            return true;

        return false;
    }
}
