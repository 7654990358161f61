/*
 * Immutable event data for a chat mix change; the class keeps reference equality and adds an
 * explicit value comparison.
 */
using QuaraTix.Models.ChatMix;

namespace QuaraTix.Models.Events.ChatMix;

public class ChatMixEventArgs(
    HashSet<string> devices,
    ChatChangeType changeType,
    int absoluteGameAttenuation,
    int absoluteChatAttenuation,
    int relativeChange
) : EventArgs
{
    public HashSet<string> Devices { get; } = devices;
    public ChatChangeType ChangeType { get; } = changeType;
    public int AbsoluteGameAttenuation { get; } = absoluteGameAttenuation;
    public int AbsoluteChatAttenuation { get; } = absoluteChatAttenuation;
    public int RelativeChange { get; } = relativeChange;

    /// <summary>
    /// Returns false for null. Devices are compared as sets, so order is ignored and {a, b} matches
    /// {b, a}. The change type and all three integer fields must match exactly.
    /// </summary>
    public bool ValuesEquals(ChatMixEventArgs obj)
    {
        return obj is not null
            && Devices.SetEquals(obj.Devices)
            && ChangeType == obj.ChangeType
            && AbsoluteGameAttenuation == obj.AbsoluteGameAttenuation
            && AbsoluteChatAttenuation == obj.AbsoluteChatAttenuation
            && RelativeChange == obj.RelativeChange;
    }
}
