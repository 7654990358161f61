/*
 * Holds shared configuration constants, such as the anonymous-user guid.
 */
using System;

namespace QuaraTix.Logging
{
    public static class Constants
    {
        public static class Configuration
        {
            public static readonly Guid ANONYMOUS_USER_UUID = Guid.Empty;
        }
    }
}
