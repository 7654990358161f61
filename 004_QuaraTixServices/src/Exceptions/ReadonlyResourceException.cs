/*
 * Builds an InvalidOperationException whose message is always "resourceName - message" and keeps
 * the resource name in ResourceName. ResourceName is also written to and read back from
 * serialization data, so it survives a serialization round trip.
 */
using System;
using System.Runtime.Serialization;

namespace QuaraTix.Services.Exceptions
{
    /// <summary>
    /// The exception that is thrown when a resource is modified while in readonly mode.
    /// </summary>
    [Serializable]
    public class ReadonlyResourceException : InvalidOperationException
    {
        /// <summary>
        /// Constructors without a resourceName argument keep this default, and it matches the name
        /// used in their message.
        /// </summary>
        public string ResourceName { get; private set; } = DefaultResourceName;

        private const string DefaultResourceName = "Readonly resource";
        private const string DefaultErrorMessage = "Cannot be modified while in readonly mode";

        public ReadonlyResourceException() : base(GetMessage(DefaultResourceName, DefaultErrorMessage))
        {
        }

        public ReadonlyResourceException(Exception inner) : base(GetMessage(DefaultResourceName, DefaultErrorMessage), inner)
        {
        }

        public ReadonlyResourceException(string resourceName) : base(GetMessage(resourceName, DefaultErrorMessage))
        {
            ResourceName = resourceName;
        }

        /// <summary>
        /// Both strings share a type, so swapping them compiles silently; message comes first and
        /// ends up after the dash.
        /// </summary>
        public ReadonlyResourceException(string message, string resourceName) : base(GetMessage(resourceName, message))
        {
            ResourceName = resourceName;
        }

        public ReadonlyResourceException(string resourceName, Exception innerException) : base(
            GetMessage(resourceName, DefaultErrorMessage), innerException)
        {
            ResourceName = resourceName;
        }

        public ReadonlyResourceException(string message, string resourceName, Exception innerException) : base(
            GetMessage(resourceName, message), innerException)
        {
            ResourceName = resourceName;
        }

        protected ReadonlyResourceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one GetObjectData writes, or deserialization fails.
            ResourceName = info.GetString(nameof(ResourceName))!;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            ArgumentNullException.ThrowIfNull(info, nameof(info));

            info.AddValue(nameof(ResourceName), ResourceName);

            base.GetObjectData(info, context);
        }

        /// <summary>
        /// For example, "Profile" with the default message gives "Profile - Cannot be modified
        /// while in readonly mode".
        /// </summary>
        private static string GetMessage(string resourceName = DefaultResourceName, string message = DefaultErrorMessage) =>
            $"{resourceName} - {message}";
    }
}
