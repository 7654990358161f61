/*
 * Constant event type names for the two prism sync versions.
 */
namespace GG.Models.InputLib;

public static class InputLibEventType
{
    public const string PrismSyncV1 = "prismSyncV1";
    public const string PrismSyncV2 = "prismSyncV2";
}
