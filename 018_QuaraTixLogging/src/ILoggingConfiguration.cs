/*
 * Contract for one-call logging setup (console minimum level, environment, version and tags), plus
 * a settable current-user guid.
 */
using System;
using System.Collections.Generic;

namespace QuaraTix.Logging
{
    public interface ILoggingConfiguration
    {
        void ConfigureLogging(LogEventLevel logEventLevel,
            string environment,
            string applicationVersion,
            IEnumerable<KeyValuePair<string, string>> tags);

        Guid UserUuid { get; set; }
    }
}
