/*
 * Generic data-access contract for one entity type keyed by TKey. It covers staging adds, updates
 * and deletes; sync and async lookups by key or predicate; composable IQueryable results with
 * eager-loaded navigations; and raw SQL entry points.
 */
using System.Linq.Expressions;

namespace Data.Services.BaseServices;
public interface IRepository<TModel, TKey> where TModel : class
{
    List<TModel> GetAll();
    TModel Add(TModel model);
    void AddRange(TModel[] model);
    void Update(TModel model);
    /// <summary>
    /// Both Get overloads can yield null when no row matches.
    /// </summary>
    Task<TModel> Get(TKey id);
    void Delete(TModel model);
    void DeleteRange(TModel[] model);
    bool Any(Expression<Func<TModel, bool>> expression);
    int Count(Expression<Func<TModel, bool>> expression);
    Task<List<TModel>> GetAll(Expression<Func<TModel, bool>> expression);
    IQueryable<TModel> GetQueryable(Expression<Func<TModel, bool>> expression);
    Task<TModel> Get(Expression<Func<TModel, bool>> expression);
    IQueryable<TModel> Include(Expression<Func<TModel, bool>> predicate, params Expression<Func<TModel, object>>[] includeProperties);
    IQueryable<TModel> Include(string includeProperties);
    IQueryable<TModel> FromSqlRaw(string sql, params object[] parameters);
    Task<int> ExecuteSqlRawAsync(string sql, params object[] parameters);
}
