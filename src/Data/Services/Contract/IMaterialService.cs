/*
 * Declares materials attached either to an entity keyed by a string id or to a customer keyed by a
 * Guid. Add and Delete have matching overloads for each side, and each side also has its own
 * listing and path lookup. Only the customer listing takes an isAdmin flag, and Delete returns a
 * string instead of a flag.
 */
using Microsoft.AspNetCore.Http;
using Models;
using Models.VM;
using System;
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface IMaterialService
    {

        Task<bool> Add(MaterialVM vm,string entityId, string serverPath, string userId, string userName);
        Task<bool> Add(MaterialVM vm, Guid customerId, string serverPath, string userId, string userName);
        Task<string> Delete(long id, string entityId, string userId);
        Task<string> Delete(long id, Guid customerId, string userId);

        Task<SearchPage> GetCustomerMaterials(Guid customerId, string userId, string apiUrl, string timezone, bool isAdmin, SearchPage search);
        Task<SearchPage> GetEntityMaterials(string entityId, string userId, string apiUrl, string timezone, SearchPage search);
        Task<string> GetEntityMaterialPathById(long materialId, string entityId, string userId);
        Task<string> GetCustomerMaterialPathById(long materialId, Guid customerId,string userId);
    }
}
