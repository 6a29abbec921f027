/*
 * Extends ICrudService over Organization with add and update that take a view model and string
 * ids; Update returns a nullable int.
 */
using Models;
using Models.DB.Organizations;
using Models.Dto;
using Models.VM;
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface IOrganizationService: ICrudService<Organization,OrganizationDto,int>
    {
        Task<int> Add(OrganizationVM vm,string userId,string organizationId);
        Task<int?> Update(OrganizationVM vm,string userId, string entityId);
    }
}
