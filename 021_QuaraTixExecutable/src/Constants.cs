using System;
using System.Linq;

namespace QuaraTix.Executable
{
    /// <summary>
    /// Holds constant values to be reused throughout the application
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Mutext constants (used to prevent multiple copies of the application from running)
        /// </summary>
        public static class Mutex
        {
            // Unique 'global' identifier for the application (hopefully!)
            public static readonly string QUARATIX_MUTEX = "Global\\SteelSeriesQuaraTix";
        }

        /// <summary>
        /// Environment constants (used for enabling/disabling features via environment variables)
        /// </summary>
        public static class Environment
        {
            // Used for enabling/disabling debug logging
            public static readonly string IS_DEBUG_LOGGING_ENABLED = "IS_DEBUG_LOGGING_ENABLED";
        }

        /// <summary>
        /// Constants for custom .NET event handlers (to facilitate invoking events all over the place!)
        /// </summary>
        public static class Events
        {
            // Shutdown of the application
            public static readonly string EVENT_SHUTDOWN = "EVENT_SHUTDOWN";
            // Event for disabling each subapp when prompted by the main process
            public static readonly string EVENT_SUB_APP_DISABLE = "EVENT_SUB_APP_DISABLE";

            // Firing this event signals the process to exit
            public static readonly string APP_START_EVENT_SHUTODOWN_ID = "QuaraTix.Executable.Startup";

        }

        /// <summary>
        /// Static constants for the database
        /// </summary>
        public static class Database
        {
            // Name of the database file
            public static readonly string DATABASE_NAME = "database.db";
        }
    }
}
