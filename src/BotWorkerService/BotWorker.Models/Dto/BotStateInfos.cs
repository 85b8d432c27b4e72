/*
 * Snapshot of a bot's stored state; as a record it compares by value in tests. CronExpression
 * belongs to Cron bots, WaitingTime to TimeSpan bots.
 */
using BotWorker.Models.Enums;

namespace BotWorker.Models.Dto;

public record BotStateInfos
{
    public EBotType BotType { get; set; }
    public bool IsActive { get; set; }
    public int FailCount { get; set; }
    public int MaxRelance { get; set; }
    public string? ExceptionDetails { get; set; }
    public DateTime LastSucces { get; set; }
    public string? MetaDataJson { get; set; }
    public string? CronExpression { get; set; }
    public TimeSpan? WaitingTime { get; set; }
}
