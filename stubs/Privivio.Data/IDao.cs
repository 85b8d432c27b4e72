// Stand-in for Privivio's data library, which no registry serves: only what BotWorker.Privivio calls.
using System.Linq.Expressions;
using Privivio.Data.Models;

namespace Privivio.Data;

public interface IDao
{
    Task<T?> FirstOrDefaultAsync<T>(Expression<Func<T, bool>> predicate) where T : Entity;

    Task<T> AddAsync<T>(T entity) where T : Entity;

    Task UpdateAsync<T>(T entity) where T : Entity;
}
