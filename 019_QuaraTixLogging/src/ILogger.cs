/*
 * Declares the logging surface that callers use through the library. It offers severity methods
 * that take a plain message, an exception with a message, or a message template with property
 * values. It also offers time-analysis calls that mark the start and end of a timed block.
 */
using System;
using System.Runtime.CompilerServices;

namespace QuaraTix.Logging
{
    public interface ILogger
    {
        /// <summary>
        /// Returns a scope whose disposal ends the timing. When the argument is omitted, the
        /// compiler fills callerMemberName with the calling member's name.
        /// </summary>
        System.IDisposable TimeAnalysis(string message = null, [CallerMemberName] string callerMemberName = "");
        void TimeAnalysis(string messageTemplate, params object[] propertyValues);
        void TimeAnalysisBegin(string message);
        void TimeAnalysisEnd(string message);
        void Information(string message);
        void Information(Exception exception, string message);
        void Information(string messageTemplate, params object[] propertyValues);
        void Warning(Exception exception, string messageTemplate);
        void Warning(string message);
        void Error(Exception exception, string message);
        void Error(string message);
        void Error(string messageTemplate, params object[] propertyValues);
        void Debug(string message);
        void Debug(string messageTemplate, params object[] propertyValues);
        void Debug(Exception exception, string message);
        void Fatal(string message);
        void Fatal(Exception exception, string message);
        void Fatal(string messageTemplate, params object[] propertyValues);

    }
}
