/*
 * Forwards log calls at information, warning, error, debug and fatal level to a wrapped Serilog
 * logger. The time analysis members are virtual hooks that do nothing here. TimeAnalysis with a
 * message first calls TimeAnalysisBegin, then returns an Endlogger that carries the message and
 * this logger, for the caller to dispose.
 */
using System;
using System.Runtime.CompilerServices;

namespace QuaraTix.Logging
{
    /// <summary>
    /// Writes through a Serilog logger. Time analysis is off here: its entries are written only by
    /// TimeAnalysisLogger, which overrides the TimeAnalysis members.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly Serilog.ILogger _logger;

        public Logger(Serilog.ILogger logger)
        {
            // A null Serilog logger is rejected at construction, so every forwarding member can
            // use _logger without checking it.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public virtual IDisposable TimeAnalysis(string message = null, [CallerMemberName] string callerMemberName = "")
        {
            // Begin runs before the returned object exists, so an override records the start even
            // if the caller never disposes it.
            TimeAnalysisBegin(message);
            return new Endlogger { Method = message, Logger = this };
        }

        public virtual void TimeAnalysis(string messageTemplate, params object[] propertyValues)
        {
        }

        public virtual void TimeAnalysisBegin(string message)
        {
        }

        public virtual void TimeAnalysisEnd(string message)
        {
        }

        /// <summary>
        /// Serilog treats a plain message as a template too, so any braces in it are read as
        /// property holes.
        /// </summary>
        public void Information(string message) => _logger.Information(message);

        public void Information(Exception exception, string message) => _logger.Information(exception, message);

        /// <summary>
        /// The values fill the template's holes by position.
        /// </summary>
        public void Information(string messageTemplate, params object[] propertyValues) => _logger.Information(messageTemplate, propertyValues);

        public void Warning(Exception exception, string messageTemplate) => _logger.Warning(exception, messageTemplate);

        public void Warning(string message) => _logger.Warning(message);

        public void Error(Exception exception, string message) => _logger.Error(exception, message);

        public void Error(string message) => _logger.Error(message);

        public void Error(string messageTemplate, params object[] propertyValues) => _logger.Error(messageTemplate, propertyValues);

        public void Debug(string message) => _logger.Debug(message);

        public void Debug(string messageTemplate, params object[] propertyValues) => _logger.Debug(messageTemplate, propertyValues);

        public void Debug(Exception exception, string message) => _logger.Debug(exception, message);

        public void Fatal(string message) => _logger.Fatal(message);

        public void Fatal(Exception exception, string message) => _logger.Fatal(exception, message);

        public void Fatal(string messageTemplate, params object[] propertyValues) => _logger.Fatal(messageTemplate, propertyValues);
    }
}
