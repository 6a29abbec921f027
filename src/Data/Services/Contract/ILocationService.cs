/*
 * Extends the generic ICrudService over Location, LocationDto and int keys, adding add, update,
 * search and name checks scoped by a string user id. Update takes a long id even though the base
 * key type is int.
 */
using Models;
using Models.DB.Users;
using Models.Dto.User;
using Models.VM;

namespace Data.Services.Contract;
public interface ILocationService : ICrudService<Location, LocationDto, int>
{    
    Task<int> Add(LocationVM dto, string userId, string createdById);
    Task<bool> Update(long Id, LocationVM vm, string userId);
    Task<SearchPage> GetAll(string userId, SearchPage search);
    Task<string> GetByName(string loc, string userId);
    Task<bool> IsExist(string newTitle, int id, string userId);
    Task GetLocationToAllAssociatedEntities(int id);
}
