/*
 * Exposes Quickset state: the active profile, which may be null, all profiles, eligible devices,
 * scanned games and two status flags. Asynchronous calls update the config of the active profile
 * or of all profiles by Guid, post a default config and put preset associations. Four events
 * report profile switches, profile edits, completed application scans and status changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuaraTix.Models.Events.Quickset;
using QuaraTix.Models.Quickset.GG.Shared;
using QuaraTix.Models.Quickset.GG.Shared.Configs;
using QuaraTix.Models.Quickset.GG.Socket;

namespace QuaraTix.Services.Quickset;

public interface IGGQuicksetService
{
    QuicksetProfile? ActiveProfile { get; }
    IEnumerable<QuicksetProfile> Profiles { get; }
    IEnumerable<EligibleDevice> EligibleDevices { get; }
    bool IsActive { get; }
    bool AreProfilesEnabled { get; }
    IEnumerable<QuicksetApplication> GetScannedGames();
    Task UpdateActiveProfileConfigAsync(Guid configId);
    Task UpdateProfilesConfigAsync(Guid deletedConfigId);
    Task PostDefaultConfig(QuicksetConfig defaultConfig);
    Task PutPresetAssociation(UpdatePresetsPayloadV1 presets);

    event EventHandler<ProfileChangedEventArgs> ProfileChanged;
    event EventHandler<object?> ProfileModified;
    event EventHandler<ApplicationsScannedData> ApplicationsScanned;
    event EventHandler StatusChanged;
}
