// Runs two bots once over the in-memory Dao, as the bot worker service does, then reports their state.
using BotWorker.Privivio;
using Privivio.Data;

// Both bots share one in-memory Dao, which holds their stored state between calls.
var dao = new Dao();
await Run(new ReportBot(dao));
await Run(new CleanupBot(dao));

// Executes only an active bot; a normal return stamps the current UTC time as last success, while
// any exception is handed to ExceptionCatched.
async Task Run<T>(AbstractBotService<T> bot) where T : BotInfo, new()
{
    if (await bot.IsActive())
    {
        try
        {
            await bot.Execute(CancellationToken.None);
            await bot.SetLastSucces(DateTime.UtcNow);
        }
        catch (Exception ex)
        {
            await bot.ExceptionCatched(ex);
        }
    }

    // The u format prints the universal sortable form, yyyy-MM-dd HH:mm:ssZ.
    Console.WriteLine($"{bot.GetIdentifier()} ({bot.DisplayName}): next launch {await bot.GetNextLaunch():u}, "
        + $"error status {await bot.GetErrorStatus()}");
    Console.WriteLine($"    {await bot.GetBotStateInfos()}");
}

class ReportBot(IDao dao) : CronBotService(dao)
{
    public override string DisplayName => "Nightly report";
    /// <summary>
    /// Five-field cron: minute 0, hour 2, every day.
    /// </summary>
    protected override string InitilCronExpression => "0 2 * * *";

    public override Task Execute(CancellationToken stoppingToken)
    {
        Console.WriteLine("Writing the nightly report");
        return Task.CompletedTask;
    }
}

class CleanupBot(IDao dao) : TimeSpanBotService(dao)
{
    public override string DisplayName => "Cleanup";
    protected override TimeSpan InitilWaitingTime => TimeSpan.FromMinutes(15);

    /// <summary>
    /// Always throws, so Run takes the catch branch and the report shows an error status.
    /// </summary>
    public override Task Execute(CancellationToken stoppingToken) =>
        throw new InvalidOperationException("Cleanup target is unreachable");
}
