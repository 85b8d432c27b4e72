/*
 * Runs a bot at a fixed interval after its last success. The first lookup seeds the row with
 * InitilWaitingTime and ten allowed failures. The next launch is derived from LastSucces and
 * WaitingTime, so SetLastSucces in the base class moves the schedule forward.
 */
using BotWorker.Models.Dto;
using BotWorker.Models.Enums;
using Privivio.Data;
using Privivio.Data.Extents;

namespace BotWorker.Privivio;

public abstract class TimeSpanBotService(IDao dao) : AbstractBotService<TimespanBotInfo>(dao)
{
    protected override EBotType BotType => EBotType.TimeSpan;

    protected abstract TimeSpan InitilWaitingTime { get; }

    public override string DisplayName { get; }

    protected override TimespanBotInfo InitBotInfo()
    {
        return new TimespanBotInfo
        {
            BotIdentifier = Identifier,
            WaitingTime = InitilWaitingTime,
            MaxRelance = 10
        };
    }

    public override Task Patch(BotPatchData botPatchData)
    {
        // Partial update: fields left null in the patch keep their stored values, including
        // WaitingTime.
        return dao.UpdateAsync<TimespanBotInfo>(b => b.BotIdentifier == Identifier, b =>
        {
            b.IsActive = botPatchData.IsActive ?? b.IsActive;
            b.WaitingTime = botPatchData.WaitingTime ?? b.WaitingTime;
            b.FailCount = botPatchData.FailCount ?? b.FailCount;
            b.MaxRelance = botPatchData.MaxRelance ?? b.MaxRelance;
            b.MetaDataJson = botPatchData.MetaDataJson ?? b.MetaDataJson;
            b.LastSucces = botPatchData.LastSucces ?? b.LastSucces;
        });
    }

    protected override async Task<BotStateInfos> GetBotStateInfos(TimespanBotInfo botInfo, BotStateInfos botStateInfos)
    {
        botStateInfos.WaitingTime = botInfo.WaitingTime;
        return botStateInfos;
    }

    public override async Task<DateTime> GetNextLaunch()
    {
        var botInfo = await GetBotInfo();
        // Example: a last success at 12:00 with a 5-minute wait gives 12:05. A row that has never
        // succeeded starts at DateTime.MinValue, so the result lies in the distant past.
        return botInfo.LastSucces + botInfo.WaitingTime;
    }
}
