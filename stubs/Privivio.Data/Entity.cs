// Stand-in for Privivio's data library, which no registry serves: only what BotWorker.Privivio calls.
namespace Privivio.Data.Models;

public abstract class Entity
{
    public int Id { get; set; }
}
