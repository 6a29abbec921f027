/*
 * Keeps records of uploaded files (path, name, extension, description) attached either to an
 * entity linked to a user or to a customer owned by a user. Each method first checks ownership, by
 * looking up the UserEntity link row or the user's Client row, and then queries Materials scoped
 * to that owner. The files on disk are not touched here: Add receives the server path from the
 * caller, and Delete returns the path so the caller can remove the file.
 */
using CsvHelper.Configuration;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility.Constants;
using Data.Utility.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using Models;
using Models.DB;
using Models.DB.Clients;
using Models.DB.Users;
using Models.Dto;
using Models.VM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    public class MaterialService : BaseService, IMaterialService
    {
        public async Task<string> GetCustomerMaterialPathById(long materialId, Guid customerId, string userId)
        {
            // Ownership check: the customer must be a Client row of this user, or UserNotFound is
            // thrown before any material is read.
            var customerExists = UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId) && x.Id.Equals(customerId)).Any();
            if (!customerExists)
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }


            // A material id belonging to a different customer returns null, the same as a missing
            // id.
            var file = await UnitOfWork.Materials.Get(x => x.Id == materialId && x.CustomerId.Equals(customerId));
            if (file == null)
                return null;
            return file.Path;
        }
        public async Task<string> GetEntityMaterialPathById(long materialId, string entityId, string userId)
        {
            // Entity materials are keyed by the link row's Id, not by the entity id, so the
            // UserEntity row must be found first.
            var userEntity = await UnitOfWork.UserEntity.Get(x => x.EntityId.Equals(entityId) && x.UserId.Equals(userId));
            if (userEntity == null)
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }

            
            var file = await UnitOfWork.Materials.Get(x => x.Id == materialId && x.UserEntityId==userEntity.Id);
            if (file == null)
                return null;
            return file.Path;
        }

        public async Task<SearchPage> GetCustomerMaterials(Guid customerId, string userId, string apiUrl, string timezone,bool isAdmin, SearchPage search)
        {
            var query = UnitOfWork.Materials.GetQueryable(x => x.CustomerId.Equals(customerId) );
            // Returns the page unchanged, with no count or data set, when the customer has no
            // materials or is not this user's client.
            if (!query.Any() || !UnitOfWork.Client.GetQueryable(x => x.UserId.Equals(userId) && x.Id.Equals(customerId)).Any()) return search;
            // Paging counts from 1: page 2 at PageSize 20 skips 20 rows.
            var res = await query.Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();
            var materialsDto = new List<MaterialDto>();
            foreach (var m in res)
            {
                materialsDto.Add(new MaterialDto
                {
                    Id = m.Id,
                    Name = m.Name,
                    FileExtension = m.FileExtension,
                    CreateBy = m.CreatedBy,
                    Created_At = TimeZoneConverter.ConvertToTimezone(m.Created_at, timezone),
                    Description = m.Description

                });
            }
            // The total is a separate count over all of the customer's materials. Example: 45 rows
            // at PageSize 20 gives 3 pages.
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            search.Data = materialsDto;
            return search;
        }


        public async Task<SearchPage> GetEntityMaterials(string entityId, string userId, string apiUrl, string timezone, SearchPage search)
        {
            // Unlike the customer listing, a missing link throws instead of returning the page
            // unchanged.
            var userEntity = await UnitOfWork.UserEntity.Get(x => x.EntityId.Equals(entityId) && x.UserId.Equals(userId));
            if (userEntity == null)
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }

            var query = UnitOfWork.Materials.GetQueryable(x => x.UserEntityId == userEntity.Id);
            // No materials leaves the search object as passed in.
            if (!query.Any()) return search;

            var res = await query.Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize).ToListAsync();
            var materialsDto = new List<MaterialDto>();
            foreach (var m in res)
            {
                materialsDto.Add(new MaterialDto
                {
                    Id = m.Id,
                    Name = m.Name,
                    FileExtension = m.FileExtension,
                    CreateBy=m.CreatedBy,
                    Created_At = TimeZoneConverter.ConvertToTimezone(m.Created_at, timezone),
                    Description=m.Description

                });
            }
            // Same paging arithmetic as the customer listing, counted over every material of this
            // link row.
            search.TotalCount = query.Count();
            search.TotalPages = (int)Math.Ceiling((double)search.TotalCount / search.PageSize);
            search.HasNext = search.CurrentPage < search.TotalPages;
            search.HasPrevious = search.CurrentPage > 1;
            search.Data = materialsDto;
            return search;
        }

        public async Task<bool> Add(MaterialVM vm, string entityId, string serverPath, string userId,string userName)
        {
            // Returns false rather than throwing when the user has no link to this entity.
            var userEntity = await UnitOfWork.UserEntity.Get(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId));
            if (userEntity == null)
            {
                return false;
            }

            UnitOfWork.Materials.Add(new Materials()
            {
                Path = serverPath,
                UserEntityId = userEntity.Id,
                CreatedBy = userName,
                Name = vm.Material.FileName,
                FileExtension = Path.GetExtension(vm.Material.FileName),
                Description = vm.Description
            });
            return await UnitOfWork.SaveChangesAsync();
        }
        public async Task<bool> Add(MaterialVM vm, Guid customerId, string serverPath,string userId, string userName)
        {
            // Only a Client row owned by this user may receive the material; otherwise false is
            // returned and nothing is added.
            var cust = await UnitOfWork.Client.Get(x => x.UserId.Equals(userId) && x.Id.Equals(customerId));
            if (cust == null)
            {
                return false;
            }

            UnitOfWork.Materials.Add(new Materials()
            {
                Path = serverPath,
                CustomerId = cust.Id,
                CreatedBy=userName,
                Name = vm.Material.FileName,
                FileExtension = Path.GetExtension(vm.Material.FileName),
                Description = vm.Description
            });
            return await UnitOfWork.SaveChangesAsync();
        }

        public async Task<string> Delete(long id, string entityId, string userId)
        {

            // Both lookups throw rather than returning false, so callers can tell a missing owner
            // from a missing file by the error.
            var userEntity = await UnitOfWork.UserEntity.Get(x => x.UserId.Equals(userId) && x.EntityId.Equals(entityId));
            if (userEntity == null)
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }

            var file = await UnitOfWork.Materials.Get(x => x.Id == id && x.UserEntityId==userEntity.Id);
            if (file == null)
            {
                throw new Exception(ExceptionErrors.FileNotFound);
            }

            UnitOfWork.Materials.Delete(file);
            await UnitOfWork.SaveChangesAsync();
            // The path is read from the removed row and returned so the caller can delete the
            // stored file.
            return file.Path;
        }
        public async Task<string> Delete(long id, Guid customerId, string userId)
        {
            // Same ownership-then-file order as the entity overload, scoped by customer instead of
            // link row.
            var cust = await UnitOfWork.Client.Get(x => x.UserId.Equals(userId) && x.Id.Equals(customerId));
            if (cust == null)
            {
                throw new Exception(ExceptionErrors.UserNotFound);
            }

            var file = await UnitOfWork.Materials.Get(x => x.Id == id && x.CustomerId==cust.Id);
            if (file == null)
            {
                throw new Exception(ExceptionErrors.FileNotFound);
            }

            UnitOfWork.Materials.Delete(file);
            await UnitOfWork.SaveChangesAsync();
            return file.Path;
        }

        
    }
}
