// Stand-in for the maker's SteelSeries.GG.Logging library, which is not to be had: the logger
// interface that GG's parts take, a Logger that writes each call to a Serilog logger (the base of
// GG.Logging's Logger), and AddLogger. Messages are written as given: they are not read as
// Serilog message templates.
using Microsoft.Extensions.DependencyInjection;

namespace SteelSeries.GG.Logging
{
    public interface ILogger
    {
        void Debug(string message);
        void Debug(Exception exception, string message);
        void Debug(IFormatProvider formatProvider, string message);
        void Debug(string message, Exception exception);
        void Information(string message);
        void Warning(string message);
        void Error(string message);
        void Error(Exception exception, string message);
        void Error(IFormatProvider formatProvider, string message);
        void Error(string message, Exception exception);
    }

    public class Logger : ILogger
    {
        private const string MessageTemplate = "{Message:l}";

        private readonly Serilog.ILogger _logger;

        public Logger(Serilog.ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Debug(string message) => _logger.Debug(MessageTemplate, message);
        public void Debug(Exception exception, string message) => _logger.Debug(exception, MessageTemplate, message);
        public void Debug(IFormatProvider formatProvider, string message) => _logger.Debug(MessageTemplate, message);
        public void Debug(string message, Exception exception) => _logger.Debug(exception, MessageTemplate, message);
        public void Information(string message) => _logger.Information(MessageTemplate, message);
        public void Warning(string message) => _logger.Warning(MessageTemplate, message);
        public void Error(string message) => _logger.Error(MessageTemplate, message);
        public void Error(Exception exception, string message) => _logger.Error(exception, MessageTemplate, message);
        public void Error(IFormatProvider formatProvider, string message) => _logger.Error(MessageTemplate, message);
        public void Error(string message, Exception exception) => _logger.Error(exception, MessageTemplate, message);
    }

    public static class LoggerServiceCollectionExtensions
    {
        /// <summary>Registers the logger as the ILogger singleton.</summary>
        public static IServiceCollection AddLogger(this IServiceCollection services, ILogger logger) =>
            services.AddSingleton(logger);
    }
}
