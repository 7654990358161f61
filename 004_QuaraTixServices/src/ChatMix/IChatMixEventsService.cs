/*
 * Declares registration, a ChatMixEventArgs handler, sending game and chat gain percentages for a
 * device id, and fetching a device's chat mix data.
 */
using QuaraTix.Models.Events.ChatMix;

namespace QuaraTix.Services.ChatMix;

public interface IChatMixEventsService
{
    void Register();

    void HandleChatMixEvents(object sender, ChatMixEventArgs e);

    void SendChatMixEvent(string mmDeviceId, float gameGainPercentage, float chatGainPercentage);

    void FetchDeviceChatMixData(string mmDeviceId);
}
