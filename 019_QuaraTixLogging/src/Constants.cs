/*
 * Groups shared configuration values under nested static classes, here the identifier for an
 * anonymous user.
 */
using System;

namespace QuaraTix.Logging;

// =======================
//  CONSTANTS
// =======================
public static class Constants
{
    // ==================================================
    //  CONFIGURATION
    // ==================================================
    public static class Configuration
    {
        /// <summary>
        /// Static readonly because C# forbids const Guid fields.
        /// </summary>
        public static readonly Guid ANONYMOUS_USER_UUID = Guid.Empty;
    }
}
