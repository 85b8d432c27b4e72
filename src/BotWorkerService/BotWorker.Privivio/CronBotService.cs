/*
 * Runs a bot on a cron schedule stored in its row. The first lookup seeds the row with
 * InitilCronExpression and ten allowed failures. The next launch is computed from the stored
 * expression, so a patched CronValue takes effect on the next call without a restart.
 */
using BotWorker.Models.Dto;
using BotWorker.Models.Enums;
using Cronos;
using Privivio.Data;
using Privivio.Data.Extents;

namespace BotWorker.Privivio;

public abstract class CronBotService(IDao dao) : AbstractBotService<CronBotInfo>(dao)
{
    protected override EBotType BotType => EBotType.Cron;

    protected abstract string InitilCronExpression { get; }
    /// <summary>
    /// Standard is the five-field Cronos format. Override it to use the format with seconds.
    /// </summary>
    protected virtual CronFormat CronFormat => CronFormat.Standard;

    public override string DisplayName { get; }

    protected override CronBotInfo InitBotInfo()
    {
        return new CronBotInfo
        {
            BotIdentifier = Identifier,
            CronValue = InitilCronExpression,
            MaxRelance = 10
        };
    }

    public override async Task<DateTime> GetNextLaunch()
    {
        var cron = CronExpression.Parse((await GetBotInfo()).CronValue, CronFormat);
        // The next occurrence is computed from the current UTC time. When the expression yields no
        // future occurrence, the method falls back to now.
        return cron.GetNextOccurrence(DateTime.UtcNow) ?? DateTime.UtcNow;
    }

    public override Task Patch(BotPatchData botPatchData)
    {
        // Partial update: each null field in the patch keeps the stored value, so a patch that
        // only sets IsActive changes nothing else.
        return dao.UpdateAsync<CronBotInfo>(b => b.BotIdentifier == Identifier, b =>
        {
            b.IsActive = botPatchData.IsActive ?? b.IsActive;
            b.CronValue = botPatchData.CronExpression ?? b.CronValue;
            b.FailCount = botPatchData.FailCount ?? b.FailCount;
            b.MaxRelance = botPatchData.MaxRelance ?? b.MaxRelance;
            b.MetaDataJson = botPatchData.MetaDataJson ?? b.MetaDataJson;
            b.LastSucces = botPatchData.LastSucces ?? b.LastSucces;
        });
    }

    protected override async Task<BotStateInfos> GetBotStateInfos(CronBotInfo botInfo, BotStateInfos botStateInfos)
    {
        // Exposes the stored expression rather than InitilCronExpression, so patched values are
        // reported.
        botStateInfos.CronExpression = botInfo.CronValue;
        return botStateInfos;
    }
}
