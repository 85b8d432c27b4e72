/*
 * Unit tests for the cron and time-span bot services over the in-memory Dao, checking initial
 * state, next-launch times, partial patches, failure escalation and state kept per bot type. The
 * two bots only supply an initial schedule and do nothing when executed, so every check reads
 * stored state back through the service's getters.
 */
using BotWorker.Models.Dto;
using BotWorker.Models.Enums;
using Privivio.Data;
using Xunit;

namespace BotWorker.Privivio.Tests;

/// <summary>
/// Daily at midnight, so its next launch is the next UTC midnight.
/// </summary>
public class CronBot(IDao dao) : CronBotService(dao)
{
    protected override string InitilCronExpression => "0 0 * * *";

    public override Task Execute(CancellationToken stoppingToken) => Task.CompletedTask;
}

/// <summary>
/// The type parameter only makes each closing a distinct bot type;
/// GenericBotClosingsKeepSeparateState relies on that.
/// </summary>
public class WaitBot<TValue>(IDao dao) : TimeSpanBotService(dao)
{
    protected override TimeSpan InitilWaitingTime => TimeSpan.FromMinutes(30);

    public override Task Execute(CancellationToken stoppingToken) => Task.CompletedTask;
}

public class BotServiceTests
{
    /// <summary>
    /// xUnit builds a new class instance per test, so each test starts with an empty Dao.
    /// </summary>
    private readonly Dao _dao = new();
    private readonly DateTime _lastSucces = new(2026, 1, 1, 8, 0, 0, DateTimeKind.Utc);

    [Fact]
    public async Task FirstStateReportCreatesTheRecordFromInitBotInfo()
    {
        // Records compare by value, so unset fields must hold defaults: FailCount 0, LastSucces
        // DateTime.MinValue, no metadata.
        Assert.Equal(new BotStateInfos
        {
            BotType = EBotType.Cron, IsActive = true, MaxRelance = 10, CronExpression = "0 0 * * *"
        }, await new CronBot(_dao).GetBotStateInfos());
        Assert.Equal(new BotStateInfos
        {
            BotType = EBotType.TimeSpan, IsActive = true, MaxRelance = 10, WaitingTime = TimeSpan.FromMinutes(30)
        }, await new WaitBot<int>(_dao).GetBotStateInfos());
    }

    [Fact]
    public async Task NextLaunchFollowsCronExpressionOrLastSuccesPlusWaitingTime()
    {
        var bot = new WaitBot<int>(_dao);
        await bot.IsActive();
        await bot.SetLastSucces(_lastSucces);

        // An 08:00 last success plus the 30-minute waiting time gives 08:30.
        Assert.Equal(_lastSucces.AddMinutes(30), await bot.GetNextLaunch());
        Assert.Equal(DateTime.UtcNow.Date.AddDays(1), await new CronBot(_dao).GetNextLaunch());
    }

    [Fact]
    public async Task CronPatchChangesGivenFieldsAndKeepsNullOnes()
    {
        var bot = new CronBot(_dao);
        await bot.IsActive();
        await bot.Patch(new BotPatchData { IsActive = false, FailCount = 2, MetaDataJson = "{}", LastSucces = _lastSucces });
        // Sets only CronExpression and MaxRelance; its null fields must leave the first patch's
        // values in place.
        await bot.Patch(new BotPatchData { CronExpression = "*/5 * * * *", MaxRelance = 3 });

        // IsActive is left out, so the expected false must survive from the first patch.
        Assert.Equal(new BotStateInfos
        {
            BotType = EBotType.Cron, FailCount = 2, MaxRelance = 3, MetaDataJson = "{}", LastSucces = _lastSucces,
            CronExpression = "*/5 * * * *"
        }, await bot.GetBotStateInfos());
    }

    [Fact]
    public async Task TimeSpanPatchChangesGivenFieldsAndKeepsNullOnes()
    {
        var bot = new WaitBot<int>(_dao);
        await bot.IsActive();
        await bot.Patch(new BotPatchData { WaitingTime = TimeSpan.FromHours(1), FailCount = 2, MetaDataJson = "{}" });
        await bot.Patch(new BotPatchData { IsActive = false, MaxRelance = 3, LastSucces = _lastSucces });

        Assert.Equal(new BotStateInfos
        {
            BotType = EBotType.TimeSpan, FailCount = 2, MaxRelance = 3, MetaDataJson = "{}", LastSucces = _lastSucces,
            WaitingTime = TimeSpan.FromHours(1)
        }, await bot.GetBotStateInfos());
    }

    [Fact]
    public async Task FailuresGoFromInRetryToUnRecovarableAndDeactivate()
    {
        var bot = new CronBot(_dao);
        Assert.Equal(EErrorStatus.None, await bot.GetErrorStatus());
        // With MaxRelance 2, the first failure gives FailCount 1, below the limit, so InRetry and
        // still active; the second reaches 2 and makes the bot unrecoverable and inactive.
        await bot.Patch(new BotPatchData { MaxRelance = 2 });

        await bot.ExceptionCatched(new InvalidOperationException("first"));
        Assert.Equal(EErrorStatus.InRetry, await bot.GetErrorStatus());
        Assert.True(await bot.IsActive());

        await bot.ExceptionCatched(new InvalidOperationException("second"));
        Assert.Equal(EErrorStatus.UnRecovarable, await bot.GetErrorStatus());
        var state = await bot.GetBotStateInfos();
        // ExceptionDetails holds the last exception's message, not the first.
        Assert.Equal((false, 2, "second"), (state.IsActive, state.FailCount, state.ExceptionDetails));
    }

    [Fact]
    public async Task SetLastSuccesStoresTheTimeAndClearsFailures()
    {
        var bot = new WaitBot<int>(_dao);
        // One failure first, so the reset to None is observable.
        await bot.ExceptionCatched(new InvalidOperationException("boom"));
        await bot.SetLastSucces(_lastSucces);

        Assert.Equal(_lastSucces, await bot.GetLastSucces());
        Assert.Equal(EErrorStatus.None, await bot.GetErrorStatus());
    }

    [Fact]
    public async Task MetaDataJsonIsStored()
    {
        var bot = new CronBot(_dao);
        await bot.IsActive();
        await bot.SetMetaDataJson("{\"page\":3}");
        // A fresh instance over the same Dao reads the value, so state lives in the Dao, not the
        // bot object.
        Assert.Equal("{\"page\":3}", await new CronBot(_dao).GetMetaDataJson());
    }

    [Fact]
    public async Task GenericBotClosingsKeepSeparateState()
    {
        var bot = new WaitBot<List<int>>(_dao);
        // Same form as GetFullGenericName: the List`1 arity suffix is replaced by its argument
        // list.
        Assert.Equal("BotWorker.Privivio.Tests.WaitBot<System.Collections.Generic.List<System.Int32>>", bot.GetIdentifier());

        await bot.IsActive();
        await bot.SetMetaDataJson("list");
        // WaitBot<int> is a different closed type, so it sees none of the list closing's metadata.
        Assert.Null(await new WaitBot<int>(_dao).GetMetaDataJson());
        Assert.Equal("list", await bot.GetMetaDataJson());
    }
}
