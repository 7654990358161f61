using System;
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Represents a redirection device change.
    /// </summary>
    public class RedirectionDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the device role the redirection device is representing.
        /// </summary>
        public DeviceRole Role { get; set; }

        /// <summary>
        /// Gets or sets the device id of the detected device.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Two events are equal when both Id (an ordinal, case-sensitive string compare) and Role
        /// match, so repeated notices for the same device compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is RedirectionDeviceEventArgs eventArgs &&
                   Id == eventArgs.Id &&
                   Role == eventArgs.Role;
        }

        /// <summary>
        /// This must hash the same fields as Equals. A null Id adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 232660793;
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = (hashCode * -1521134295) + Role.GetHashCode();
            return hashCode;
        }
    }
}
