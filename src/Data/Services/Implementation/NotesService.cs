/*
 * Stores notes on customers or user entities and pages them back, through BaseService's UnitOfWork
 * and Mapper. The add overloads map a view model to a Notes row, stamp owner and creator ids, and
 * save. The two readers build a filtered query and return the caller's SearchPage unchanged when
 * nothing matches. Otherwise they fill one page, newest first, with its counts, and shift each
 * Created_at into the caller's timezone after mapping to NotesDto.
 */
using Data.Services.Contract;
using Data.Services.BaseServices;
using Models;
using Models.DB;
using Models.Dto;
using Models.VM;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models.DB.Users;

namespace Data.Services.Implementation
{
    public class NotesService : BaseService, INotesService
    {

        /// <summary>
        /// UserId and CreatedById are set after mapping, so any values the view model carried for
        /// them are replaced; the result is what SaveChangesAsync reports.
        /// </summary>
        public async Task<bool> AddNotes(NotesCustomerVM vm, string userId, string createdById)
        {
            var _model = Mapper.Map<Notes>(vm);
            _model.UserId = userId;
            _model.CreatedById = createdById;
            UnitOfWork.Notes.Add(_model);
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<bool> AddNotes(NotesEntityVM vm, string userId, long userEntityId, string createdById)
        {
            var _model = Mapper.Map<Notes>(vm);
            _model.UserId = userId;
            _model.UserEntityId = userEntityId;
            _model.CreatedById = createdById;
            UnitOfWork.Notes.Add(_model);
            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Reads _model.Id only after the save, so the returned value is the key assigned when the
        /// row was stored; the save's boolean is discarded.
        /// </summary>
        public async Task<long> AddNotes(NotesVM vm, string userId, string createdById)
        {
            var _model = Mapper.Map<Notes>(vm);
            _model.UserId = userId;
            _model.CreatedById = createdById;
            UnitOfWork.Notes.Add(_model);
            await UnitOfWork.SaveChangesAsync();
            return _model.Id;
        }

        /// <summary>
        /// For non-private types every caller sees all notes of the customer; only private notes
        /// are narrowed to the caller's UserId, and admins skip that narrowing.
        /// </summary>
        public async Task<SearchPage> GetAllNotesByCustomerId(Guid customerId, string userId, int noteType, bool isAdmin,
            SearchPage search, string timezone)
        {
            var query = UnitOfWork.Notes
                .GetQueryable(x => x.CustomerId.Equals(customerId) && x.NoteType == noteType);

            // If not admin, filter by userId
            if (!isAdmin && noteType == (int)Data.Utility.Constants.NoteType.Private)
            {
                query = query.Where(x => x.UserId.Equals(userId));
            }

            // With no matching note the SearchPage comes back exactly as passed in, keeping its
            // earlier counts and Data.
            if (query?.Any() == false)
                return search;

            // CurrentPage is 1-based: page 3 with PageSize 10 skips 20 rows and takes up to 10,
            // newest first, with CreatedBy loaded for the mapping.
            var result = await query.Include(x => x.CreatedBy)
                .OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();

            // Counts use the unpaged query: 25 notes with PageSize 10 give Ceiling(2.5) = 3 pages,
            // so page 3 has no next and page 1 no previous.
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling(search.TotalCount / (double)search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;


            var data = Mapper.Map<NotesDto[]>(result);

            if (data != null)
            {
                foreach (var item in data)
                {
                    item.Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, timezone);
                }
            }

            search.Data = data;

            return search;
        }


        /// <summary>
        /// Resolves entityId to a UserEntity row, then lists notes linked to that row's Id; a
        /// missing entity or no notes returns the SearchPage unchanged.
        /// </summary>
        public async Task<SearchPage> GetAllNotesByEntityId(string entityId, string userId, int noteType, SearchPage search, string timezone)
        {
            IQueryable<Notes> query;

            // Public notes: the entity is found by EntityId alone and no author filter is applied.
            if (noteType == (int)Data.Utility.Constants.NoteType.Public)
            {
                var entity = await UnitOfWork.UserEntity
                    .Get(x => x.EntityId.Equals(entityId));

                if (entity == null)
                    return search;

                query = UnitOfWork.Notes
                    .GetQueryable(x => x.UserEntityId == entity.Id && x.NoteType == noteType);

                if (!query.Any())
                    return search;
            }
            else
            {
                // Any other type requires the entity to belong to userId and each note to have
                // UserId equal to userId.
                var entity = await UnitOfWork.UserEntity
                    .Get(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId));

                if (entity == null)
                    return search;

                query = UnitOfWork.Notes
                    .GetQueryable(x => x.UserEntityId == entity.Id && x.NoteType == noteType && x.UserId.Equals(userId));

                if (!query.Any())
                    return search;
            }

            var result = await query.Include(x => x.CreatedBy)
                .OrderByDescending(x => x.Created_at)
                .Skip((search.CurrentPage - 1) * search.PageSize)
                .Take(search.PageSize)
                .ToListAsync();

            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling(search.TotalCount / (double)search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;

            var data = Mapper.Map<NotesDto[]>(result);

            if (data != null)
            {
                foreach (var item in data)
                {
                    item.Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, timezone);
                }
            }

            search.Data = data;

            return search;
        }
      }
}
