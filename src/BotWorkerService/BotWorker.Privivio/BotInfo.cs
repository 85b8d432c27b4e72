/*
 * Defines the persisted bot state, with one shared base row and two subtypes that add either a
 * fixed interval or a cron expression. The defaults apply only when a row is built without
 * explicit values.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Privivio.Data.Models;

namespace BotWorker.Privivio
{
    [Table("bot_infos", Schema = "BotWorker")]
    public abstract class BotInfo : Entity
    {
        public string? BotIdentifier { get; set; }
        public bool IsActive { get; set; } = true;
        public string? ExceptionDetails { get; set; }
        public int FailCount { get; set; }
        /// <summary>
        /// The services' InitBotInfo overrides replace this default with 10.
        /// </summary>
        public int MaxRelance { get; set; } = 1;
        /// <summary>
        /// MinValue marks a bot that has never succeeded.
        /// </summary>
        public DateTime LastSucces { get; set; } = DateTime.MinValue;
        public string? MetaDataJson { get; set; }
    }

    public class TimespanBotInfo : BotInfo
    {
        public TimeSpan WaitingTime { get; set; } = TimeSpan.FromMinutes(5);
    }

    public class CronBotInfo : BotInfo
    {
        public string? CronValue { get; set; }
    }
}
