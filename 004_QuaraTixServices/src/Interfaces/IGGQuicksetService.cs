/*
 * Declares read access to quickset profiles, the active profile, eligible devices, status flags
 * and scanned games. Asynchronous calls update the active profile's config, update profiles after
 * a config is deleted, post a default config and put preset associations. Events report profile
 * changes, profile modifications, completed scans and status changes.
 */
using QuaraTix.Models.Events.Quickset;
using QuaraTix.Models.Quickset.GG.Shared;
using QuaraTix.Models.Quickset.GG.Shared.Configs;
using QuaraTix.Models.Quickset.GG.Socket;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ApplicationsScannedData = QuaraTix.Models.Quickset.GG.Socket.ApplicationsScannedData;

namespace QuaraTix.Services.Interfaces;

public interface IGGQuicksetService
{
    QuicksetProfile ActiveProfile { get; }

    IEnumerable<QuicksetProfile> Profiles { get; }

    IEnumerable<EligibleDevice> EligibleDevices { get; }

    bool IsActive { get; }

    bool AreProfilesEnabled { get; }

    /// <summary>
    /// Requests the applications scanned by the device in the driver.
    /// </summary>
    /// <returns>
    /// The device apps.
    /// </returns>
    IEnumerable<QuicksetApplication> GetScannedGames();

    Task UpdateActiveProfileConfigAsync(Guid configId);

    Task UpdateProfilesConfigAsync(Guid deletedConfigId);

    Task PostDefaultConfig(QuicksetConfig defaultConfig);

    Task PutPresetAssociation(UpdatePresetsPayloadV1 presets);

    event EventHandler<ProfileChangedEventArgs> ProfileChanged;
    /// <summary>
    /// ProfileModified carries a plain object payload, so handlers must cast it to a concrete type
    /// to use it.
    /// </summary>
    event EventHandler<object> ProfileModified;
    event EventHandler<ApplicationsScannedData> ApplicationsScanned;
    event EventHandler StatusChanged;
}
