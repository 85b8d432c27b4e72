/*
 * How a bot is scheduled: by cron expression or by a waiting time.
 */
namespace BotWorker.Models.Enums;

public enum EBotType
{
    Cron,
    TimeSpan
}
