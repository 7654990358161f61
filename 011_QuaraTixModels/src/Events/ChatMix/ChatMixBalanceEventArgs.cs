/*
 * Event data holding the chat mix balance before and after a change.
 */
namespace QuaraTix.Models.Events.ChatMix;

public class ChatMixBalanceEventArgs(float newBalance, float oldBalance) : EventArgs
{
    public float NewBalance { get; set; } = newBalance;
    public float OldBalance { get; set; } = oldBalance;
}
