/*
 * Holds one audio sample as a device role, a file name and a full path. Json.NET reads and writes
 * it under the keys role, fileName and fullPathName, and two samples are equal when all three
 * fields match.
 */
using Newtonsoft.Json;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Models.AudioSample
{
    public class AudioSample
    {
        [JsonProperty("role")]
        public DeviceRole DeviceRole { get; set; }
        [JsonProperty("fileName")]
        public string FileName { get; set; }
        [JsonProperty("fullPathName")]
        public string FullPathName { get; set; }

        public AudioSample(DeviceRole deviceRole, string fileName, string fullPathName)
        {
            DeviceRole = deviceRole;
            FileName = fileName;
            FullPathName = fullPathName;
        }

        public override bool Equals(object obj)
        {
            // Because this uses as rather than an exact type check, an instance of a subclass can
            // compare equal, while null or any other type gives false.
            AudioSample other = obj as AudioSample;

            if (other == null)
            {
                return false;
            }

            return DeviceRole == other.DeviceRole
                && FileName == other.FileName
                && FullPathName == other.FullPathName;
        }

        /// <summary>
        /// Combines the same three fields that Equals compares, so equal samples produce equal
        /// hashes. The multiplications wrap on overflow in C#'s default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -1209707702;
            hashCode = hashCode * -1521134295 + DeviceRole.GetHashCode();
            hashCode = hashCode * -1521134295 + FileName.GetHashCode();
            hashCode = hashCode * -1521134295 + FullPathName.GetHashCode();
            return hashCode;
        }
    }
}
