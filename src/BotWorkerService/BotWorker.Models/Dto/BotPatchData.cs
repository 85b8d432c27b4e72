/*
 * Partial update for a bot's stored state: a null property leaves that field unchanged, as the
 * patch tests check.
 */
namespace BotWorker.Models.Dto;

public record BotPatchData
{
    public bool? IsActive { get; set; }
    public string? CronExpression { get; set; }
    public TimeSpan? WaitingTime { get; set; }
    public int? FailCount { get; set; }
    public int? MaxRelance { get; set; }
    public string? MetaDataJson { get; set; }
    public DateTime? LastSucces { get; set; }
}
