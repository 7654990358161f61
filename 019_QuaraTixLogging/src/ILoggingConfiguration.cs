/*
 * Contract for building a configured ILogger and for holding the identifier of the current user.
 */
using System;
using System.Collections.Generic;

namespace QuaraTix.Logging
{
    public interface ILoggingConfiguration
    {
        public ILogger CreateLogger(LogEventLevel logEventLevel, string environment, string applicationVersion, bool isTimeAnalysisEnabled, IEnumerable<KeyValuePair<string, string>> tags);
        Guid UserUuid { get; set; }
    }
}
