/*
 * Declares adjusting chat mix by a balance step, tagged with its ActionSource.
 */
using QuaraTix.Models.SubAppActions;

namespace QuaraTix.Services.EventActionHandlers.ChatMix;

public interface IChatMixActionHandler
{
    public void SetChatmix(ActionSource source, float balanceStep);
}
