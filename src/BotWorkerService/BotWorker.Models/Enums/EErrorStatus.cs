/*
 * Failure state: none, failing but retried, or out of retries.
 */
namespace BotWorker.Models.Enums;

public enum EErrorStatus
{
    None,
    InRetry,
    UnRecovarable
}
