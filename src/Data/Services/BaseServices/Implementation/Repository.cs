/*
 * Generic Entity Framework Core implementation of IRepository over one DbSet taken from
 * ApplicationDbContext. Add, Update and Delete only change tracking state; rows are written when
 * SaveChangesAsync runs on that context. Any, Count and both GetAll overloads run at once, and the
 * Get overloads run when awaited. GetQueryable, Include and FromSqlRaw return an IQueryable that
 * callers keep composing and execute later, as TrailService does.
 */
using Database;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Data.Services.BaseServices;
public class Repository<TModel, TKey>: IRepository<TModel, TKey> where TModel : class
{
    private readonly ApplicationDbContext _db;
    /// <summary>
    /// Resolved once in the constructor; every method reads and writes this set.
    /// </summary>
    private DbSet<TModel> table { get; set; }
    public Repository(ApplicationDbContext dB)
    {
        _db = dB;
        table = dB.Set<TModel>();
    }

    public TModel Add(TModel model)
        =>  table.Add(model).Entity;

    public bool Any(Expression<Func<TModel, bool>> expression) => table.Any(expression);

    public void AddRange(TModel[] model) => table.AddRange(model);

    public int Count(Expression<Func<TModel, bool>> expression) => table.Count(expression);

    /// <summary>
    /// Loads the whole table into memory synchronously, with no filter.
    /// </summary>
    public List<TModel> GetAll() => [.. table];

    public IQueryable<TModel> GetQueryable(Expression<Func<TModel, bool>> expression) => table.Where(expression);

    public async Task<List<TModel>> GetAll(Expression<Func<TModel, bool>> expression) => await table.Where(expression).ToListAsync();

    /// <summary>
    /// FindAsync returns an entity the context already tracks without querying, and yields null
    /// when no row has the key.
    /// </summary>
    public async Task<TModel> Get(TKey id) => await table
        .FindAsync(id);

    /// <summary>
    /// Returns the first match, or null when none matches.
    /// </summary>
    public async Task<TModel> Get(Expression<Func<TModel, bool>> expression) => await table.FirstOrDefaultAsync(expression);

    public void Update(TModel model) => table.Update(model);

    public void Delete(TModel model) => table.Remove(model);

    public void DeleteRange(TModel[] model) => table.RemoveRange(model);

    public IQueryable<TModel> Include(Expression<Func<TModel, bool>> predicate, 
        params Expression<Func<TModel, object>>[] includeProperties)
    {
        IQueryable<TModel> query = table.Where(predicate);

        foreach (var includeProperty in includeProperties)
        {
            query = query.Include(includeProperty);
        }

        return query;
    }

    /// <summary>
    /// Splits a comma-separated list of navigation paths, dropping empty segments, so
    /// "ReferBy,,ReferTo" adds two Include calls; no filter is applied.
    /// </summary>
    public IQueryable<TModel> Include(string includeProperties)
    {
        IQueryable<TModel> query = table;

        foreach (var includeProperty in includeProperties.Split
            (new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            query = query.Include(includeProperty);
        }

        return query;
    }

    /// <summary>
    /// The SQL becomes the source of a query over this set, so callers can keep composing on the
    /// result.
    /// </summary>
    public IQueryable<TModel> FromSqlRaw(string sql, params object[] parameters)
    {
        return table.FromSqlRaw(sql, parameters);
    }

    /// <summary>
    /// Runs a command against the database outside change tracking and returns the affected row
    /// count.
    /// </summary>
    public async Task<int> ExecuteSqlRawAsync(string sql, params object[] parameters)
    {
        return await _db.Database.ExecuteSqlRawAsync(sql, parameters);
    }

}
