/*
 * Carries a profile change to event handlers, either copied from a socket change message whose
 * profile name, type and configs are taken as they stand, or left empty and filled through the
 * init setters.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

using QuaraTix.Models.Quickset.GG.Shared.Configs;
using QuaraTix.Models.Quickset.GG.Socket;

namespace QuaraTix.Models.Events.Quickset;

public class ProfileChangedEventArgs : EventArgs
{
    public ProfileChangedEventArgs()
    {
    }

    public ProfileChangedEventArgs(ForegroundAppOrProfileChangeData data)
    {
        // Null data and data without a profile change both throw ArgumentException, so callers
        // should check HasProfileChange first.
        if (data == null || !data.HasProfileChange)
            throw new ArgumentException("data has no profile change");
        this.Configs = data.Configs;
        this.ProfileName = data.ProfileName;
        this.ProfileType = data.ProfileType;
    }

    public string ProfileName { get; init; }

    public string ProfileType { get; init; }

    public IEnumerable<QuicksetConfig> Configs { get; init; }
}
