/*
 * Two flags on wireless device support and connection, false unless set.
 */
namespace QuaraTix.Models.SubAppActions
{
    public record EngineDeviceData
    {
        public bool IsWirelessSteelseriesSupported { get; set; }
        public bool IsWirelessSteelseriesConnected { get; set; }
    }
}
