/*
 * Mutable record holding a count, a timestamp and a HasLogged flag.
 */
using System;

namespace QuaraTix.Models.Middleware
{
    public record RequestRate
    {
        public int Count { get; set; }

        public DateTime Timestamp { get; set; }

        public bool HasLogged { get; set; }
    }
}
