/*
 * Holds the shared GUID that marks a user as anonymous.
 */
using System;

namespace QuaraTix.Logging.Constants
{
    public static class Configuration
    {
        public static readonly Guid AnonymousUserUuid = Guid.Empty;
    }
}
