// Stand-in for Privivio's data library, which no registry serves: an in-memory IDao that keeps a
// serialized copy of each entity by Id, so that a change reaches it only through AddAsync or UpdateAsync.
using System.Linq.Expressions;
using System.Text.Json;
using Privivio.Data.Models;

namespace Privivio.Data;

public class Dao : IDao
{
    private readonly Dictionary<int, (Type Type, string Json)> _rows = [];

    public Task<T?> FirstOrDefaultAsync<T>(Expression<Func<T, bool>> predicate) where T : Entity
    {
        var entity = _rows.Values
            .Where(row => row.Type == typeof(T))
            .Select(row => JsonSerializer.Deserialize<T>(row.Json)!)
            .FirstOrDefault(predicate.Compile());
        return Task.FromResult(entity);
    }

    public async Task<T> AddAsync<T>(T entity) where T : Entity
    {
        entity.Id = _rows.Count + 1;
        await UpdateAsync(entity);
        return entity;
    }

    public Task UpdateAsync<T>(T entity) where T : Entity
    {
        _rows[entity.Id] = (typeof(T), JsonSerializer.Serialize(entity));
        return Task.CompletedTask;
    }
}
