// Stand-in for Privivio's data library, which no registry serves: only what BotWorker.Privivio calls.
using System.Linq.Expressions;
using Privivio.Data.Models;

namespace Privivio.Data.Extents;

public static class DaoExtents
{
    public static async Task UpdateAsync<T>(this IDao dao, Expression<Func<T, bool>> predicate, Action<T> update)
        where T : Entity
    {
        var entity = await dao.FirstOrDefaultAsync(predicate);
        if (entity is null)
            return;

        update(entity);
        await dao.UpdateAsync(entity);
    }
}
