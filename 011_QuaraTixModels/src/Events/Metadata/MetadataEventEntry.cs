/*
 * Pairs a device name with its feature set and compares two entries by their values rather than by
 * reference.
 */
using QuaraTix.Models.Features;

namespace QuaraTix.Models.Events.Metadata {
    public class MetadataEventEntry {
        public string Device { get; }
        public HashSet<Feature> SupportedFeatures { get; }
        public MetadataEventEntry(string device, HashSet<Feature> supportedFeatures) {
            Device = device;
            SupportedFeatures = supportedFeatures;
        }
        /// <summary>
        /// Feature order is ignored, so sets holding the same members match; a null argument yields
        /// false.
        /// </summary>
        public bool ValuesEquals(MetadataEventEntry obj) {
            return obj != null && Device == obj.Device &&
                SupportedFeatures.SetEquals(obj.SupportedFeatures);
        }
    }
}
