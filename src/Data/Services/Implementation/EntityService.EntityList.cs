/*
 * Builds one page of business or service-provider list rows for an admin, as view models. It
 * filters the admin's entity links by type, status, a self-exclusion and an optional text search,
 * then orders and pages them. It loads related data in bulk for just that page: specialties, and
 * linked providers or businesses with their address and specialty links. The per-row projection
 * then reads from those lookups by id. The paging totals are written into the same SearchPage that
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Helpers;
using Data.Utility.Constants;
using Models;
using Models.DB.CategoriesSpecialty;
using Models.DB.Users;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.User;
using Models.VM;
using Microsoft.EntityFrameworkCore;

namespace Data.Services.Implementation;

public partial class EntityService : BaseService, IEntityService
{
  #region Entity List

  public async Task<SearchPage> EntityList(string adminId, int entityType, int? userStatus, string entityId, SearchPage search, string timezone, bool isEntity)
  {
      // Rows are scoped to the admin's own links of the requested type, and soft-deleted entities
      // are dropped here. The split query keeps the many collection includes from multiplying rows
      // in a single join.
      var users = UnitOfWork.UserEntity.GetQueryable(x => x.UserId.Equals(adminId) && x.Entity.Status != (int)UserStatus.Deleted && x.EntityType == entityType)
 .Include(x => x.Entity).Include(x => x.EntityAddresses).ThenInclude(x => x.EntityAddressSpecialties).ThenInclude(x => x.EntitySpecialty)
 .Include(x => x.Category).Include(x => x.CreatedBy).Include(x => x.EntitySpecialties).Include(x => x.CustomerSurvey)
 .ThenInclude(x => x.CustomerSurveyQuestions).AsSplitQuery().AsNoTracking();

      if (userStatus.HasValue)
      {
          users = users.Where(x => x.Entity != null && x.Entity.Status == (int)userStatus);
      }

      // When nothing matches the admin, type and status filters, the SearchPage comes back as it
      // arrived, with Data and the counts untouched. The self-exclusion and text search below are
      // not part of this check.
      if (!users.Any())
      {
          return search;
      }

      if (isEntity)
      {
          // Leaves out the caller's own entity, so an entity listing its peers never sees itself.
          users = users.Where(x => !x.EntityId.Equals(entityId));
      }

      if (!string.IsNullOrEmpty(search.SearchTerm))
      {
          switch (search.FilterBy)
          {
              // Search by business name
              case (int)SearchType.Business:
                  // Matches a term in either the first or last name, ignoring case; a null last
                  // name only blocks its own half of the test.
                  users = users.Where(x => x.Entity != null && x.Entity.FirstName.ToLower().Contains(search.SearchTerm.ToLower()) ||
                                      (x.Entity != null && (x.Entity.LastName != null && x.Entity.LastName.ToLower().Contains(search.SearchTerm.ToLower()))));
                  break;

              // Search by business Email
              case (int)SearchType.Email:
                  users = users.Where(x => x.Entity != null && x.Entity.Email.ToLower().Contains(search.SearchTerm.ToLower()));
                  break;

              // Search by Address
              case (int)SearchType.Address:
                  users = users.Where(x => x.EntityAddresses.Any(x => x.AddressLine1.ToLower().Contains(search.SearchTerm.ToLower()))
                                      || x.EntityAddresses.Any(x => x.AddressLine2 != null && x.AddressLine2.ToLower().Contains(search.SearchTerm.ToLower())));
                  break;
          }
      }

      // Orders by status rank, Active 0, Inactive 1, any other 2, Expired 3, Cancelled 4, then by
      // first name. Pages are 1-based: page 3 with size 10 skips 20 rows and takes 10.
      var items = await users.OrderBy(x => x.Entity.Status == (int)UserStatus.Active ? 0 : x.Entity.Status == (int)UserStatus.Inactive ? 1 :
                                           x.Entity.Status == (int)UserStatus.Expired ? 3 : x.Entity.Status == (int)UserStatus.Cancelled ? 4 : 2).ThenBy(x => x.Entity.FirstName).Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize)
          .ToListAsync();

      var userEntityIds = items.Select(x => x.Id);
      // Specialties are fetched in one query for the ids on this page only, not for every filtered
      // row.
      var entitySpecialties = await UnitOfWork.EntitySpecialty.GetQueryable(x => x.UserEntityId != null && userEntityIds.Contains((long)x.UserEntityId))
          .AsNoTracking().Include(x => x.Specialty).AsQueryable().ToListAsync();

      var serviceProviders = Array.Empty<long>();
      var spLinkedEntityAddress = Array.Empty<SPLinkedEntityAddress>();
      var spLinkedEntityAddressSpecialty = Array.Empty<SPLinkedEntityAddressSpecialty>();
      var linkedServiceProviders = new List<UserEntity>();
      var linkedBusinesses = new List<UserEntity>();

      // Only the lookups for the requested type are filled; the other arrays and lists stay empty,
      // so the projection finds nothing in them.
      if (entityType == (int)EntityTypes.Entity)
      {
          var entityIds = items.Select(x => x.EntityId);
          linkedServiceProviders = UnitOfWork.UserEntity.GetQueryable(x => entityIds.Contains(x.EntityLinkId)).AsNoTracking().Include(x => x.Entity).ToList();
      }
      else if (entityType == (int)EntityTypes.ServiceProvider)
      {
          serviceProviders = items.Where(x => x.EntityType == (int)EntityTypes.ServiceProvider).Select(x => x.Id).ToArray();
          spLinkedEntityAddress = UnitOfWork.SPLinkedEntityAddress.GetQueryable(x => serviceProviders.Contains(x.ServiceProviderId))
              .Include(x => x.EntityAddress).AsNoTracking().ToArray();
          // Specialty links are keyed by the ids of the address links just loaded, so this must
          // run after the query above.
          spLinkedEntityAddressSpecialty = UnitOfWork.SPLinkedEntityAddressSpecialty.GetQueryable(x => spLinkedEntityAddress.Select(a => a.Id).Contains(x.SPLinkedEntityAddressId))
              .AsNoTracking().Include(x => x.ServiceProviderSpecialty).ThenInclude(x => x.Specialty).ToArray();
          var spEntitiesLinkedIds = items.Select(x => x.EntityLinkId);
          linkedBusinesses = UnitOfWork.UserEntity.GetQueryable(x => spEntitiesLinkedIds.Contains(x.EntityId)).AsNoTracking().Include(x => x.Entity).ToList();
      }

      search.Data = items.Select(item =>
      {
          var basicFields = Mapper.Map<UserEntityBasicDetails>(item);
          basicFields.Created_at = TimeZoneConverter.ConvertToTimezone(item.Created_at, timezone);
          // Update EntityAddresses for Searching
          if (item.EntityType == (int)EntityTypes.Entity)
          {

            // Addresses are sorted by type, and the flat address fields below come from the first
            // Physical one. City, State and County fall back to 0 when there is none.
            basicFields.EntityAddresses = item.EntityAddresses
                                              .OrderBy(a => a.AddressType)
                                              .Select(Mapper.Map<EntityAddressDto>)
                                              .ToArray();

            basicFields.AddressLine1 = basicFields.EntityAddresses.FirstOrDefault(a => a.AddressType == (int)AddressType.Physical)?.AddressLine1;
            basicFields.AddressLine2 = basicFields.EntityAddresses.FirstOrDefault(a => a.AddressType == (int)AddressType.Physical)?.AddressLine2;
            basicFields.Latitude = basicFields.EntityAddresses.FirstOrDefault(a => a.AddressType == (int)AddressType.Physical)?.Latitude;
            basicFields.Longitude = basicFields.EntityAddresses.FirstOrDefault(a => a.AddressType == (int)AddressType.Physical)?.Longitude;
            basicFields.City = basicFields.EntityAddresses.FirstOrDefault(a => a.AddressType == (int)AddressType.Physical)?.City ?? 0;
            basicFields.State = basicFields.EntityAddresses.FirstOrDefault(a => a.AddressType == (int)AddressType.Physical)?.State ?? 0;
            basicFields.County = basicFields.EntityAddresses.FirstOrDefault(a => a.AddressType == (int)AddressType.Physical)?.County ?? 0;

              // Lists the first names of providers whose link id points at this business.
              basicFields.EntityServiceProviders = linkedServiceProviders.Where(x => x.EntityLinkId == item.EntityId)
                                                        .Select(x => x.Entity)
                                                        .Select(x => x.FirstName)
                                                        .ToArray();

          }
          else if (item.EntityType == (int)EntityTypes.ServiceProvider)
          {
              basicFields.EntityLinkId = item.EntityLinkId;
              var linkEntityAddressesIdSpecialties = new List<SPEntityAddressSpecialtyVM>();
              // Adds one entry per linked address of this provider, holding that address id and
              // the specialty ids chosen for it there.
              foreach (var linkedItem in spLinkedEntityAddress.Where(x => x.ServiceProviderId == item.Id))
              {
                  var linkEntityAddressSpecialtyIds = spLinkedEntityAddressSpecialty
                   .Where(x => x.SPLinkedEntityAddressId == linkedItem.Id).Select(x => x.ServiceProviderSpecialty).Select(x => x.SpecialtyId).ToArray();
                  linkEntityAddressesIdSpecialties.Add(new SPEntityAddressSpecialtyVM
                  {
                      LinkEntityAddressId = linkedItem.EntityAddressId,
                      SpecialtyId = linkEntityAddressSpecialtyIds.ToArray(),
                  });
              }
              basicFields.LinkEntityAddressesIds = linkEntityAddressesIdSpecialties.ToArray();
              // The flat address fields come from the provider's first address link; if it has
              // none they keep their mapped values.
              var address = spLinkedEntityAddress.FirstOrDefault(x => x.ServiceProviderId == item.Id)?.EntityAddress;
              if (address != null)
              {
                  basicFields.AddressLine1 = address?.AddressLine1;
                  basicFields.AddressLine2 = address?.AddressLine2;
                  basicFields.Latitude = address?.Latitude;
                  basicFields.Longitude = address?.Longitude;
                  basicFields.City = address?.City ?? 0;
                  basicFields.State = address?.State ?? 0;
                  basicFields.County = address?.County ?? 0;
              }
              // SingleOrDefault throws if more than one loaded business has the provider's link
              // id, and gives null when none matches.
              basicFields.ServiceProviderEntity = linkedBusinesses.Where(x => x.EntityId == item.EntityLinkId)
                                                        .Select(x => x.Entity)
                                                        .Select(x => x.FirstName)
                                                        .SingleOrDefault();
          }
          // With no profile image, an avatar URL is built from the name. A business named "Acme
          // Dental" with no last name gives "Acme+Dental"; a null first name uses the email part
          // before "@".
          if (string.IsNullOrEmpty(item.Entity.ProfileImage))
          {
              var firstName = item.EntityType == (int)EntityTypes.Entity ? item?.Entity?.FirstName?.Replace(" ", "+") : item.Entity.FirstName;
              var lastName = item?.Entity.LastName != null ? "+" + item?.Entity.LastName : string.Empty;
              var avatarName = item.Entity.FirstName != null ? firstName + lastName : item?.Entity.Email?.Split("@")[0];
              basicFields.ProfileImage = "https://ui-avatars.com/api/?name=" + avatarName + "&size=330";
          }

          basicFields.Category = Mapper.Map<CategoryDto>(item.Category);

          // Update EntityServices for Searching and make a separate Array
          var entitySpecialty = entitySpecialties.Where(x => x.UserEntityId == item.Id);
          if (entitySpecialty.Any())
          {
              // Left at its mapped value when this row has no specialties in the page-wide lookup.
              basicFields.EntitySpecialties = Mapper.Map<EntitySpecialtyDto[]>(entitySpecialty);
          }

          // Uses the first question's answer from each survey and averages the answers that are
          // not null, capped at 5. Answers 4, 5 and 3 give 4.0, and no answers give 0.
          var questionAnswers = item.CustomerSurvey?.Select(x => x.CustomerSurveyQuestions.FirstOrDefault()).ToList();
          var answers = questionAnswers?.Select(x => x?.Answer).Where(i => i != null).Select(i => (int)i).ToList();
          var rating = answers != null && answers.Any() ? Math.Min(answers.Average(), 5) : 0;
          basicFields.Rating = rating;
          basicFields.TotalRating = rating;
          
          return basicFields;
      }).ToList();

      // The count re-runs the filtered query without paging, so it covers every match and not just
      // this page. For example, 25 matches with size 10 give 3 pages, and page 2 has both next and
      // previous.
      search.TotalCount = users.Count();
      search.TotalPages = (int)Math.Ceiling(search.TotalCount / (double)search.PageSize);
      search.HasNext = search.CurrentPage < search.TotalPages;
      search.HasPrevious = search.CurrentPage > 1;

      return search;
  }
  #endregion Entity List
}
