/*
 * Defines the logging contract that the rest of the program calls, with one method group per
 * severity. Each level has a plain-message overload and an exception overload, and all but Warning
 * also take a template with values. LoggingConfiguration registers an implementation of it in the
 * Unity container, and NativeLogger resolves it from there.
 */
using System;

namespace QuaraTix.Logging
{
    public interface ILogger
    {
        void Information(string message);

        void Information(Exception exception,
            string message);

        void Information(string messageTemplate, params object[] propertyValues);

        void Warning(Exception exception,
            string messageTemplate);

        void Warning(string message);

        void Error(Exception exception,
            string message);

        void Error(string message);

        void Error(string messageTemplate, params object[] propertyValues);

        void Debug(string message);

        void Debug(string messageTemplate, params object[] propertyValues);

        void Debug(Exception exception,
            string message);

        void Fatal(string message);

        void Fatal(Exception exception,
            string message);

        void Fatal(string messageTemplate, params object[] propertyValues);
    }
}
