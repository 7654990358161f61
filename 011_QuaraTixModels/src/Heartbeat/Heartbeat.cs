/*
 * Exposes the machine's current local time, not UTC, through an interface.
 */
using System;

namespace QuaraTix.Models.Heartbeat
{
    public class DateTimeInfo : IDateTimeInfo
    {
        /// <summary>
        /// Reads the clock afresh on every access.
        /// </summary>
        public DateTime Now => DateTime.Now;
    }

    public interface IDateTimeInfo
    {
        DateTime Now { get; }
    }
}
