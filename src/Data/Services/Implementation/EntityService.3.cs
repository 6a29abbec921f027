using System.Linq.Expressions;
using AutoMapper;
using Data.Services.BaseServices;
using Microsoft.AspNetCore.Authentication.BearerToken;
using Microsoft.EntityFrameworkCore;
using Models.Dto;
using Models.SpReq;
using Database.AppDbContext;
using Database.AppDbContext.Models;
using Models.DB.Users;
using Data.Services.Contract;
using System.Data;
using Microsoft.Extensions.Configuration;
using Models.VM;
using Models;
using System.Text.Json;
using Data.Utility;
using Data.Utility.Pagination;
using Newtonsoft.Json;
using MimeKit;
using Models.Dto.User;
using Models.SpRes;
using Models.Enums;
using Models.DB;
using Models.DB.Surveys;
using Models.DB.CategoriesSpecialty;
using Google.Apis.Logging;
using Microsoft.Extensions.Logging;
using static System.Collections.Specialized.BitVector32;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Models.Dto.Admin;
using Azure;
using Amazon.Runtime.Internal.Transform;
using Microsoft.IdentityModel.Tokens;
using System.Drawing.Text;
using Microsoft.AspNetCore.Http.HttpResults;
using Amazon.S3.Model;
using Utility;

namespace Data.Services.Implementation;

public partial class EntityService : BaseService, IEntityService
{
    public async Task<MapSearchPage> GetSpEntitiesMapSearch(string userId, string entityId, MapSearchPage search, bool isEntity)
    {
        var query = _sqlContext.UserEntity
            .Include(u => u.User)
            .Include(u => u.UserIdentity)
            .Include(u => u.EntityAddresses.Where(x => x.Status == (int)CodeValueContants.ACTIVE && x.IsActive == true))
            .ThenInclude(e => e.State)
            .Where(u => string.IsNullOrEmpty(search.entityType) || u.EntityType == search.entityType)
            .Where(u => u.User.EmailVerified == (int)CodeValueContants.RESPONSE_SUCCESS && string.IsNullOrEmpty(u.UserIdentity.ProfessionalLicenseExpirationDate) && (DateTime.Parse(u.UserIdentity.ProfessionalLicenseExpirationDate) > DateTime.Now));

        #region Service provider entities matching the term
        List<long> eIds = _sqlContext.SPLinkedEntityAddressSpecialty
            .Where(s => s.EntitySpecialty.Specialty.Text.Contains(search.term))
            .Select(s => s.ServiceProviderSpecialty.ServiceProvider.UserEntityId)
            .Union(
                _sqlContext.SPLinkedEntityAddressSpecialty
                .Where(s => s.ServiceProviderSpecialty.Specialty.Text.Contains(search.term))
                .Select(s => s.ServiceProviderSpecialty.ServiceProvider.UserEntityId)
            ).ToList();
        #endregion

        List<UserEntity> result;

        if (isEntity)
        {
            result = await query
             .Where(e => e.EntityAddresses.Any(x =>
             x.IsActive == true &&
             x.IsVerified == (int)CodeValueContants.RESPONSE_SUCCESS &&
             x.Latitude >= search.south!.Value &&
             x.Latitude <= search.north!.Value &&
             x.Longitude >= search.west!.Value &&
             x.Longitude <= search.east!.Value &&
             eIds.Contains(e.Id)))
             .AsNoTracking().ToListAsync();
        }
        else
        {
            IEnumerable<string> entityIds = _sqlContext.LinkedUserEntity
            .AsNoTracking()
            .Where(e => e.ParentEntityId == entityId)
            .Select(e => e.Id)
            .ToArray();

            result = await query
                .Where(e => e.EntityAddresses.Any(x =>
                                    x.IsActive == true &&
                                    x.IsVerified == (int)CodeValueContants.RESPONSE_SUCCESS &&
                                    x.Latitude >= search.south!.Value &&
                                    x.Latitude <= search.north!.Value &&
                                    x.Longitude >= search.west!.Value &&
                                    x.Longitude <= search.east!.Value &&
                                    eIds.Contains(e.Id))
                            && entityIds.Contains(e.EntityId)
                            ).AsNoTracking().ToListAsync();
        }

        #region Get all addresses based on user entity ids
        var userEntityIds = result.Select(u => u.Id).ToList();

        List<SPLinkedEntityAddress> spLinkedToAddress = _sqlContext
            .SPLinkedEntityAddress
            .AsNoTracking()
            .Where(s => userEntityIds.Contains(s.ServiceProviderId))
            .Include(s => s.EntityAddress)
            .ToList();
        #endregion
        return PopulateMapData(userId, new SearchPage
        {
            page = search.page,
            size = search.size,
            entityType = search.entityType,
            entityId = search.entityId

        }, result, spLinkedToAddress);
    }
}
