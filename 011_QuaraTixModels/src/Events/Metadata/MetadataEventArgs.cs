/*
 * Event arguments holding the given list of device entries by reference.
 */
namespace QuaraTix.Models.Events.Metadata;

public class MetadataEventArgs(List<MetadataEntryEventArgs> devices) : EventArgs
{
    public List<MetadataEntryEventArgs> Devices { get; } = devices;
}
