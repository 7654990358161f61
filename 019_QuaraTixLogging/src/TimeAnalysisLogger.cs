/*
 * Logger subclass that writes timing entries at Debug level. Each entry carries the seconds
 * elapsed since this instance was created. Begin and end entries also carry the managed thread id.
 * TimeAnalysis with a message logs the begin entry and returns an Endlogger, whose disposal logs
 * the matching end entry.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace QuaraTix.Logging
{
    public class TimeAnalysisLogger : Logger
    {
        /// <summary>
        /// Captured at construction, so all timestamps from this instance are measured from the
        /// same point.
        /// </summary>
        private readonly DateTime _startTime = DateTime.UtcNow;

        public TimeAnalysisLogger(Serilog.ILogger logger) : base(logger)
        {
        }

        public override IDisposable TimeAnalysis(string message = null, [CallerMemberName] string callerMemberName = "")
        {
            if (message == null)
            {
                // Scans the current stack for the first frame whose method name equals
                // callerMemberName. For a call inside Load of a class named OrderService, the
                // message becomes "OrderService Load". If no frame matches, the null class name
                // concatenates as empty, giving " Load".
                var callingMethodFrame = Array.Find(new StackTrace().GetFrames(), f => f.GetMethod()?.Name == callerMemberName);
                var callingMethod = callingMethodFrame?.GetMethod();
                var className = callingMethod?.DeclaringType?.Name;
                message = className + " " + callerMemberName;
            }

            TimeAnalysisBegin(message);
            // Disposing this object, for example at the end of a using block, calls
            // TimeAnalysisEnd with the same message.
            return new Endlogger { Method = message, Logger = this };
        }

        public override void TimeAnalysis(string messageTemplate, params object[] propertyValues)
        {
            var timestamp = (DateTime.UtcNow - GetInitialDateTime()).TotalSeconds;
            // The elapsed seconds are appended to the template text itself. The template's
            // placeholders are still filled from propertyValues by Debug. At 2.5 seconds after
            // creation, the text ends with "timestamp: 2.5 seconds".
            var output = $"[{nameof(TimeAnalysis)}] {messageTemplate}, timestamp: " +
                         $"{timestamp} seconds";
            Debug(output, propertyValues);
        }

        public override void TimeAnalysisBegin(string message)
        {
            var timestamp = (DateTime.UtcNow - GetInitialDateTime()).TotalSeconds;
            var output = $"[{nameof(TimeAnalysis)}] " +
                         $"begin of method {message} " +
                         $"ThreadId {Environment.CurrentManagedThreadId}: {timestamp} seconds";
            Debug(output);
        }

        public override void TimeAnalysisEnd(string message)
        {
            var timestamp = (DateTime.UtcNow - GetInitialDateTime()).TotalSeconds;
            var output = $"[{nameof(TimeAnalysis)}] " +
                         $"end of method {message} " +
                         $"ThreadId {Environment.CurrentManagedThreadId}: {timestamp} seconds";
            Debug(output);
        }

        private DateTime GetInitialDateTime()
        {
            return _startTime;
        }
    }
}
