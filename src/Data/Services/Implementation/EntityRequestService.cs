/*
 * Stores change requests as a JSON payload with a request type and status, and reads them back by
 * deserializing the payload into a view model chosen from the request type. Reads are scoped by
 * role: callers in the entity role see requests whose UserEntity.EntityId equals their id, and
 * other callers see those whose UserEntity.UserId matches, with cancelled requests left out of
 * their KPIs and lists. ChangeStatus writes the caller's chosen status after ownership checks for
 * Accepted, Rejected and Cancelled, and UpdateIsAddedStatus marks a request Added. GetAll filters
 * by search term in memory after loading, then sorts, pages and attaches per-type pending counts
 * from GetTotalPendingRequest.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Constants;
using Data.Utility.EnumModels;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.DB;
using Models.DB.Users;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.VM;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Data.Services.Implementation
{
    public class EntityRequestService : BaseService, IEntityRequestService
    {
        /// <summary>
        /// The view model is serialized as-is and its CLR type is not stored, so the payload shape
        /// must match requestType, because Get and GetAll pick the deserialization type from that
        /// number alone. New requests always start Pending, and the result is whatever
        /// SaveChangesAsync reports.
        /// </summary>
        public async Task<bool> Add(object vm, long userEntityId, int requestType)
        {
            EntityRequest request = new EntityRequest
            {
                JsonObj = JsonConvert.SerializeObject(vm),
                UserEntityId = userEntityId,
                RequestType = requestType,
                Status = (int)EntityRequestStatus.Pending,
            };
            UnitOfWork.EntityRequest.Add(request);
            return await UnitOfWork.SaveChangesAsync();
        }
        /// <summary>
        /// Runs three separate Count queries over the same scoped query, one per status.
        /// </summary>
        public (int, int, int) GetKPIs(int requestType, string userId, string roleName)
        {
            var query = UnitOfWork.EntityRequest.GetQueryable(x => x.RequestType == requestType);
            // The role name is compared with ordinal, case-sensitive string equality, so only an
            // exact match takes the entity branch. Non-entity callers match on UserId and never
            // count cancelled requests, while entity callers match on EntityId with cancelled
            // requests still in scope.
            if (!roleName.Equals(RolesConstant.EntityRole))
            {
                query = query.Where(x => x.UserEntity != null && x.UserEntity.UserId.Equals(userId) && x.Status != (int)EntityRequestStatus.Cancelled);
            }
            else if (roleName.Equals(RolesConstant.EntityRole))
            {
                query = query.Where(x => x.UserEntity != null && x.UserEntity.EntityId.Equals(userId));
            }
            var totalPendingRequest = query.Count(x => x.Status == (int)EntityRequestStatus.Pending);
            var totalApprovedRequest = query.Count(x => x.Status == (int)EntityRequestStatus.Accepted);
            var totalCompletedRequest = query.Count(x => x.Status == (int)EntityRequestStatus.Added);
            // The tuple order is approved, pending, completed, which differs from the order the
            // counts are computed in, so callers must read positions accordingly.
            return (totalApprovedRequest, totalPendingRequest, totalCompletedRequest);

        }
        /// <summary>
        /// Returns null both when the id does not exist and when it exists but belongs to someone
        /// else under the role scoping, so callers cannot tell the two apart. Unlike the list
        /// methods, cancelled requests are not excluded here.
        /// </summary>
        public EntityRequestDto? Get(int requestId, string userId, string roleName, string timezone, bool isEntity)
        {
            var query = UnitOfWork.EntityRequest.GetQueryable(x => x.Id == requestId);
            if (!roleName.Equals(RolesConstant.EntityRole))
            {
                query = query.Where(x => x.UserEntity != null && x.UserEntity.UserId.Equals(userId));
            }
            if (roleName.Equals(RolesConstant.EntityRole))
            {
                query = query.Where(x => x.UserEntity != null && x.UserEntity.EntityId.Equals(userId));
            }

            var dbEntity = query.FirstOrDefault();
            if (dbEntity is null)
            {
                return null;
            }
            var result = Mapper.Map<EntityRequestDto>(dbEntity);
            // Created_at is converted from the stored value into the caller's timezone before the
            // payload is attached.
            result.Created_at = TimeZoneConverter.ConvertToTimezone(dbEntity.Created_at, timezone);

            // Request types other than Location, Category, Entity and UpdateEntity get no payload
            // assigned to Obj.
            if (result.RequestType == (int)EntityRequestType.Location)
            {
                var obj = JsonConvert.DeserializeObject<LocationVM>(dbEntity.JsonObj);
                if (obj is not null)
                {
                    result.Obj = obj;
                }
            }
            else if (result.RequestType == (int)EntityRequestType.Category)
            {
                var obj = JsonConvert.DeserializeObject<CategoriesRequestDto>(dbEntity.JsonObj);
                if (obj is not null)
                {
                    if (obj.Specialties?.Any() == true)
                    {
                        // Add Index to each specialty back for update.
                        foreach (var (value, i) in obj.Specialties
                            .Select((val, index) => (val, index)))
                        {
                            // Indexes are one-based in list order, so three specialties receive 1,
                            // 2 and 3.
                            value.Index = i + 1;
                        }
                    }
                }
                if (obj is not null)
                {
                    result.Obj = obj;
                }
            }
            else if (result.RequestType == (int)EntityRequestType.Entity
                || result.RequestType == (int)EntityRequestType.UpdateEntity)
            {
                var obj = JsonConvert.DeserializeObject<RequestEntityVM>(dbEntity.JsonObj);
                if (obj is not null)
                {
                    result.Obj = obj;
                }
            }
            // For entity callers, notes are hidden only on Entity and UpdateEntity requests;
            // Location and Category requests keep them.
            if (isEntity && (result.RequestType == (int)EntityRequestType.Entity
                || result.RequestType == (int)EntityRequestType.UpdateEntity))
            {
                result.RejectionNotes = null;
                result.Notes = null;
            }

            return result;
        }
        /// <summary>
        /// All rows matching type, role scope and status are loaded into memory, and the search
        /// term is applied afterwards against the deserialized payload, so TotalCount reflects the
        /// search-filtered set rather than the database count.
        /// </summary>
        public SearchPage GetAll(int requestType, string userId, string roleName, string timezone, int status, bool isEntity, SearchPage search)
        {
            // The UserEntity.Entity include is needed because the entity-request search reads
            // dto.UserEntity.Entity names, and the notes includes feed the mapped DTO.
            var query = UnitOfWork.EntityRequest
                .GetQueryable(x => x.RequestType == requestType)
                .Include(x => x.RejectionNotes)
                .Include(x => x.Notes)
                .Include(x => x.UserEntity)
                .ThenInclude(x => x.Entity)
                .AsQueryable();
            if (!roleName.Equals(RolesConstant.EntityRole))
            {
                query = query.Where(x => x.UserEntity != null && x.UserEntity.UserId.Equals(userId) && x.Status != (int)EntityRequestStatus.Cancelled);
            }
            else if (roleName.Equals(RolesConstant.EntityRole))
            {
                query = query.Where(x => x.UserEntity != null && x.UserEntity.EntityId.Equals(userId));
            }
            else
            {
                return search;
            }
            // A status of 0 means no status filter; any other value must equal the stored status
            // exactly.
            if (status != 0)
            {
                query = query.Where(x => x.Status == status);
            }
            var dbResult = query.ToList();
            if (dbResult is null)
            {
                return search;
            }
            var result = new List<EntityRequestDto>();
            foreach (var request in dbResult)
            {
                var dto = Mapper.Map<EntityRequestDto>(request);
                // Rows whose JsonObj is null are dropped entirely, because the Add call sits
                // inside this block.
                if (request is not null && request.JsonObj is not null)
                {
                    // convert time zone
                    dto.Created_at = TimeZoneConverter.ConvertToTimezone(request.Created_at, timezone);
                    // requestType comes from the parameter, which matches every row because the
                    // query is already filtered on it.
                    if (requestType == (int)EntityRequestType.Location)
                    {
                        var obj = JsonConvert.DeserializeObject<LocationVM>(request.JsonObj);
                        if (obj is null)
                        {
                            continue;
                        }
                        // Matching is case-insensitive through ToLower on both sides and is a
                        // substring test on the title only.
                        if (!string.IsNullOrEmpty(search.SearchTerm)
                            && (!obj.Title.ToLower().Contains(search.SearchTerm.ToLower())))
                        {
                            continue;
                        }
                        dto.Obj = obj;
                    }
                    else if (requestType == (int)EntityRequestType.Category)
                    {
                        var obj = JsonConvert.DeserializeObject<CategoriesRequestDto>(request.JsonObj);
                        if (obj is null)
                        {
                            continue;
                        }
                        // A category matches when either its own name or any specialty name
                        // contains the term; specialties with a null name are skipped.
                        if (!string.IsNullOrEmpty(search.SearchTerm)
                            && (!obj.Name.ToLower().Contains(search.SearchTerm.ToLower())
                                && !(obj?.Specialties?.Any(x => x.Name is not null && x.Name.ToLower().Contains(search.SearchTerm.ToLower())) == true)))
                        {
                            continue;
                        }

                        if (obj is not null)
                        {
                            if (obj.Specialties?.Any() == true)
                            {
                                // Add Index to each specialty back for update.
                                foreach (var (value, i) in obj.Specialties
                                    .Select((val, index) => (val, index)))
                                {
                                    value.Index = i + 1;
                                }
                            }
                        }
                        if (obj is not null)
                        {
                            dto.Obj = obj;
                        }
                    }
                    else if (requestType == (int)EntityRequestType.Entity
                    || requestType == (int)EntityRequestType.UpdateEntity)
                    {
                        var obj = JsonConvert.DeserializeObject<RequestEntityVM>(request.JsonObj);
                        if (obj is null)
                        {
                            continue;
                        }
                        // An entity request matches on any of the payload's names, email, phone or
                        // address lines, or on the linked entity's first or last name;
                        // AddressLine2 may be null and then counts as no match.
                        if (!string.IsNullOrEmpty(search.SearchTerm)
                            && (!obj.FirstName.ToLower().Contains(search.SearchTerm.ToLower())
                            && !obj.LastName.ToLower().Contains(search.SearchTerm.ToLower())
                            && !obj.Email.ToLower().Contains(search.SearchTerm.ToLower())
                            && !obj.Phone.ToLower().Contains(search.SearchTerm.ToLower())
                            && !obj.AddressLine1.ToLower().Contains(search.SearchTerm.ToLower())
                            && !(obj.AddressLine2?.ToLower().Contains(search.SearchTerm.ToLower()) ?? false)
                            && !dto.UserEntity.Entity.FirstName.ToLower().Contains(search.SearchTerm.ToLower())
                            && !dto.UserEntity.Entity.LastName.ToLower().Contains(search.SearchTerm.ToLower())
                            ))
                        {
                            continue;
                        }

                        dto.Obj = obj;
                    }

                    // The status model is built from the mapped integer status cast to
                    // EntityRequestStatus.
                    dto.EnumStatusModel = new EnumStatusModel((EntityRequestStatus)dto.Status);
                    // Same hiding of notes for entity callers as in Get, applied per row before it
                    // is added.
                    if (isEntity && (dto.RequestType == (int)EntityRequestType.Entity
                        || dto.RequestType == (int)EntityRequestType.UpdateEntity))
                    {
                        dto.RejectionNotes = null;
                        dto.Notes = null;
                    }
                    result.Add(dto);
                }
            }

            // Sorting uses the timezone-converted Created_at, then pages with one-based
            // CurrentPage: page 2 with PageSize 10 skips 10 and takes 10. The four pending counts
            // run their own queries keyed by isEntity rather than roleName, and ignore the search
            // term and status filter.
            var resultVM = new
            {
                Data = result.OrderByDescending(x => x.Created_at).Skip((search.CurrentPage - 1) * search.PageSize)
                    .Take(search.PageSize).ToList(),
                totalPendingRequestLocation = GetTotalPendingRequest(userId, isEntity, (int)EntityRequestType.Location),
                totalPendingRequestCategory = GetTotalPendingRequest(userId, isEntity, (int)EntityRequestType.Category),
                totalPendingRequestEntityRequest = GetTotalPendingRequest(userId, isEntity, (int)EntityRequestType.Entity),
                totalPendingRequestEntityUpdateRequest = GetTotalPendingRequest(userId, isEntity, (int)EntityRequestType.UpdateEntity),
            };

            search.Data = resultVM;
            // apply pagination
            search.TotalCount = result.Count;
            // With 25 matches and PageSize 10, 25/10 = 2.5 rounds up to 3 pages, so HasNext is
            // true on pages 1 and 2 and HasPrevious on pages 2 and 3.
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            return search;
        }
        /// <summary>
        /// Accepting or rejecting requires the caller to be the UserEntity's UserId and the request
        /// not to be already Accepted or Rejected; cancelling requires the caller to be its
        /// EntityId. Other status values are written without checks, and a request with no
        /// UserEntity skips the ownership checks.
        /// </summary>
        public async Task<EntityRequest?> ChangeStatus(long requestId, int status, string userId, long? noteId = null, long? rejectionNoteId = null)
        {
            var request = await UnitOfWork.EntityRequest
                .GetQueryable(x => x.Id == requestId)
                .Include(x => x.UserEntity)
                .ThenInclude(x => x.Entity)
                .FirstOrDefaultAsync();
            if (request is null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }
            if (status == (int)EntityRequestStatus.Accepted
                || status == (int)EntityRequestStatus.Rejected)
            {
                if (request.UserEntity is not null && !request.UserEntity.UserId.Equals(userId))
                {
                    throw new Exception(ExceptionErrors.RequestNotFound);
                }
                if (request.Status == (int)EntityRequestStatus.Accepted
                    || request.Status == (int)EntityRequestStatus.Rejected)
                {
                    // The message carries the enum name of the current status, for example
                    // "Request already Accepted".
                    throw new Exception($"Request already {(EntityRequestStatus)request.Status}");
                }
            }
            else if (status == (int)EntityRequestStatus.Cancelled)
            {
                if (request.UserEntity is not null && !request.UserEntity.EntityId.Equals(userId))
                {
                    throw new Exception(ExceptionErrors.RequestNotFound);
                }
            }
            request.Status = status;
            request.Updated_at = DateTime.UtcNow;
            // Both note ids are overwritten on every call, so passing null clears any note set by
            // an earlier change.
            request.RejectionNotesId = rejectionNoteId;
            request.NotesId = noteId;
            // Returns the tracked entity when the save reports success and null otherwise; callers
            // must treat null as a failed write.
            return await UnitOfWork.SaveChangesAsync() ? request : null;
        }

        /// <summary>
        /// Throws unless the request exists, is Accepted, has a UserEntity and, when that link
        /// exists, belongs to the caller by UserId; on success it returns the linked EntityId.
        /// </summary>
        public async Task<string?> CheckAndGetEntityId(int requestId, string userId)
        {
            var result = await UnitOfWork.EntityRequest.GetQueryable(x => x.Id == requestId).Include(x => x.UserEntity).FirstOrDefaultAsync();
            if (result is null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }
            if (result.Status != (int)EntityRequestStatus.Accepted)
            {
                throw new Exception("Request is not accepted");
            }
            if (result.Status == (int)EntityRequestStatus.Accepted
                || result.Status == (int)EntityRequestStatus.Rejected)
            {
                if (result.UserEntity is not null && !result.UserEntity.UserId.Equals(userId))
                {
                    throw new Exception(ExceptionErrors.DataNotFound);
                }
            }
            if (result.UserEntity is null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }
            return result.UserEntity.EntityId;
        }
        /// <summary>
        /// The ownership check runs only when the current status is Accepted or Rejected; from any
        /// other status the request is set to Added without it. Updated_at is not changed here,
        /// unlike ChangeStatus.
        /// </summary>
        public async Task<bool> UpdateIsAddedStatus(int requestId, string userId)
        {
            var result = await UnitOfWork.EntityRequest.GetQueryable(x => x.Id == requestId).Include(x => x.UserEntity).FirstOrDefaultAsync();
            if (result is null)
            {
                throw new Exception(ExceptionErrors.DataNotFound);
            }

            if (result.Status == (int)EntityRequestStatus.Accepted
                || result.Status == (int)EntityRequestStatus.Rejected)
            {
                if (result.UserEntity is not null && !result.UserEntity.UserId.Equals(userId))
                {
                    throw new Exception(ExceptionErrors.RequestNotFound);
                }
            }
            result.Status = (int)EntityRequestStatus.Added;
            return await UnitOfWork.SaveChangesAsync();
        }
        /// <summary>
        /// Works in two steps: load the ids of the caller's UserEntity rows, by EntityId for
        /// entities and by UserId otherwise, then count pending requests whose UserEntityId is in
        /// that list; Entity Framework translates the in-memory list Contains into a SQL IN. An
        /// empty id list yields 0.
        /// </summary>
        public int GetTotalPendingRequest(string userId, bool isEntity)
        {
            int totalPendingRequest = 0;
            if (isEntity)
            {
                var userEntity = UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(userId)).Select(x => x.Id).ToList();
                totalPendingRequest = UnitOfWork.EntityRequest.GetQueryable(x => x.Status == (int)EntityRequestStatus.Pending && userEntity.Contains(x.UserEntityId)).Count();
            }
            else
            {
                // Get userEntities list
                var userEntities = UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(userId)).Select(x => x.Id).ToList();
                totalPendingRequest = UnitOfWork.EntityRequest.GetQueryable(x => x.Status == (int)EntityRequestStatus.Pending && userEntities.Contains(x.UserEntityId)).Count();
            }
            return totalPendingRequest;
        }

        /// <summary>
        /// Same two-step count as the overload above with an extra request type filter; GetAll
        /// calls it once per request type.
        /// </summary>
        public int GetTotalPendingRequest(string userId, bool isEntity, int requestType)
        {
            int totalPendingRequest = 0;
            if (isEntity)
            {
                var userEntity = UnitOfWork.UserEntity.GetQueryable(x => x.EntityId.Equals(userId)).Select(x => x.Id).ToList();
                totalPendingRequest = UnitOfWork.EntityRequest.GetQueryable(x => x.RequestType == requestType && x.Status == (int)EntityRequestStatus.Pending && userEntity.Contains(x.UserEntityId)).Count();
            }
            else
            {
                // Get userEntities list
                var userEntities = UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(userId)).Select(x => x.Id).ToList();
                totalPendingRequest = UnitOfWork.EntityRequest.GetQueryable(x => x.RequestType == requestType && x.Status == (int)EntityRequestStatus.Pending && userEntities.Contains(x.UserEntityId)).Count();
            }
            return totalPendingRequest;
        }

        /// <summary>
        /// Looks up by id alone with no role or ownership scoping and maps the raw row to
        /// RequestDto.
        /// </summary>
        public async Task<RequestDto?> Get(long requestId)
        {
            var result = await UnitOfWork.EntityRequest.Get(x => x.Id == requestId);
            return Mapper.Map<RequestDto>(result);
        }
    }
}
