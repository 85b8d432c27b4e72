/*
 * Provides the shared lifecycle for a scheduled bot whose state lives in one persisted row of type
 * T, found by the bot's identifier. Each read goes through GetBotInfo, which creates the row from
 * InitBotInfo the first time it is missing, so callers never see a null row. Failures feed
 * ExceptionCatched, which counts them and deactivates the bot once the count reaches MaxRelance. A
 * success resets the count. Derived classes supply the schedule (GetNextLaunch), the initial row,
 * the type-specific state fields and how a patch is applied.
 */
using BotWorker.Abstractions.Extents;
using BotWorker.Models.Dto;
using BotWorker.Models.Enums;
using Privivio.Data;
using Privivio.Data.Extents;

namespace BotWorker.Privivio;

public abstract class AbstractBotService<T> where T : BotInfo, new()
{
    private readonly IDao _dao;

    protected AbstractBotService(IDao dao)
    {
        _dao = dao;
        Tags = new Dictionary<string, string>();
        TypeRetryExceptions = [];
    }

    protected abstract EBotType BotType { get; }

    /// <summary>
    /// Read on every lookup, so it always reflects the runtime type of the concrete service.
    /// </summary>
    protected string Identifier => GetIdentifier();

    public virtual Dictionary<string, string> Tags { get; }

    public virtual IEnumerable<Type> TypeRetryExceptions { get; }

    public abstract string DisplayName { get; }

    public abstract Task Execute(CancellationToken stoppingToken);

    protected abstract T InitBotInfo();

    public async Task<BotStateInfos> GetBotStateInfos()
    {
        var botInfo = await GetBotInfo();
        var botStateInfos = new BotStateInfos
        {
            BotType = BotType,
            FailCount = botInfo.FailCount,
            ExceptionDetails = botInfo.ExceptionDetails,
            LastSucces = botInfo.LastSucces,
            MaxRelance = botInfo.MaxRelance,
            MetaDataJson = botInfo.MetaDataJson,
            IsActive = botInfo.IsActive
        };

        // The base copy holds the fields shared by every bot type; the derived overload adds the
        // fields specific to its schedule type.
        return await GetBotStateInfos(botInfo, botStateInfos);
    }

    public abstract Task<DateTime> GetNextLaunch();

    public abstract Task Patch(BotPatchData botPatchData);

    /// <summary>
    /// Lazily creates the row: the first call for an identifier inserts InitBotInfo's result, and
    /// later calls return the stored row.
    /// </summary>
    protected async Task<T> GetBotInfo()
    {
        var botInfo = await _dao.FirstOrDefaultAsync<T>(b => b.BotIdentifier == Identifier);
        if (botInfo is not null)
            return botInfo;

        botInfo = InitBotInfo();
        return await _dao.AddAsync(botInfo);
    }

    protected abstract Task<BotStateInfos> GetBotStateInfos(T botInfo, BotStateInfos botStateInfos);
    public virtual async Task ExceptionCatched(Exception ex)
    {
        var botInfo = await GetBotInfo();
        botInfo.FailCount++;
        botInfo.ExceptionDetails = ex.Message;
        // The bot stays active while failures remain under the limit: with MaxRelance 10, failures
        // 1 to 9 keep it active and the tenth sets IsActive to false.
        botInfo.IsActive = botInfo.FailCount < botInfo.MaxRelance;
        await _dao.UpdateAsync(botInfo);
    }

    public virtual async Task<bool> IsActive()
    {
        var botInfo = await GetBotInfo();
        return botInfo.IsActive;
    }

    public virtual async Task<DateTime> GetLastSucces()
    {
        var botInfo = await GetBotInfo();
        return botInfo.LastSucces;
    }

    public async Task SetLastSucces(DateTime lastSucces)
    {
        // Updates by identifier without loading the row first. It clears FailCount and leaves
        // IsActive as stored.
        await _dao.UpdateAsync<T>(b => b.BotIdentifier == Identifier, b =>
        {
            b.LastSucces = lastSucces;
            b.FailCount = 0;
        });
    }

    public virtual async Task<string?> GetMetaDataJson()
    {
        var botInfo = await GetBotInfo();
        return botInfo.MetaDataJson;
    }

    public async Task SetMetaDataJson(string? metaDataJson)
    {
        await _dao.UpdateAsync<T>(b => b.BotIdentifier == Identifier, b => b.MetaDataJson = metaDataJson);
    }

    /// <summary>
    /// Keyed on the concrete type, so each service subclass maps to its own row.
    /// </summary>
    public virtual string GetIdentifier() => GetType().GetFullGenericName();

    public async Task<EErrorStatus> GetErrorStatus()
    {
        var botInfo = await GetBotInfo();
        // Example with MaxRelance 10: FailCount 0 gives None, 3 gives InRetry, and 10 or more
        // gives UnRecovarable.
        if (botInfo.FailCount == 0)
            return EErrorStatus.None;

        if (botInfo.FailCount < botInfo.MaxRelance)
            return EErrorStatus.InRetry;

        return EErrorStatus.UnRecovarable;
    }
}
