/*
 * Logging calls for sub-apps, each carrying a console color and an app name.
 */
using GG.Models.Logger;

namespace GG.Logging.Loggers;

public interface ISubAppLogger
{
    void Information(ConsoleColors consoleColor, string appName, string message);
    void Error(ConsoleColors consoleColor, string appName, string message);
}
