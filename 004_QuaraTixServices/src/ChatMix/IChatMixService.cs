using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Events.ChatMix;
using QuaraTix.Models.SubApps;
using QuaraTix.Services.Engine;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.ChatMix;

public interface IChatMixService
{
    /// <summary>
    /// Fully qualified, because inside QuaraTix.Services.ChatMix the bare name ChatMix resolves
    /// to this namespace.
    /// </summary>
    QuaraTix.Models.AudioSettings.ChatMix? Data { get; }
    void SetChatMixFromUser(QuaraTix.Models.AudioSettings.ChatMix? data, bool needNotify = true);

    /// <summary>
    /// Takes a set of device ids, so one call covers several devices with no duplicates.
    /// </summary>
    void SetChatMixFromDevice(ISet<string> mmDeviceIds, float gameGainPercentage, float chatGainPercentage);

    event EventHandler ChatMixStatusChanged;

    /// <summary>
    /// Status changes carry no payload, but balance changes carry ChatMixBalanceEventArgs.
    /// </summary>
    event EventHandler<ChatMixBalanceEventArgs> ChatMixBalanceChanged;
}
