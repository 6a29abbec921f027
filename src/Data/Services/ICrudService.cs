/*
 * Generic CRUD contract where every operation except Details takes the caller's user id; one
 * GetAll overload fills a paged SearchPage.
 */
namespace Data.Services;
public interface ICrudService<TModel, TDto, TKey>
{
    Task<TDto> Get(TKey id, string userId);
    Task<List<TDto>> GetAll(string userId);
    Task<Models.SearchPage> GetAll(string userId, Models.SearchPage search);
    Task<TKey> Add(TDto dto, string userId);
    Task<bool> Update(TDto dto, string userId);
    Task<bool> Delete(TKey id, string userId);
    Task<TDto> Details(TKey id);
}
