/*
 * Bundles LinkAll state in one positional record: an on/off flag, classic redirections, fallback
 * devices grouped by device role, and keyboard shortcuts.
 */
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Fallback;
using QuaraTix.Models.KeyboardShortcuts;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Models.LinkAll;

/// <summary>
/// The generic KeyValuePair here is the System.Collections.Generic one, pairing each role with its
/// devices.
/// </summary>
public record LinkAllData(
    bool IsEnabled,
    IEnumerable<ClassicRedirection> ClassicRedirections,
    IEnumerable<KeyValuePair<DeviceRole, IEnumerable<ExtendedFallbackDeviceData>>> Devices,
    IEnumerable<KeyboardShortcut> Shortcuts
);
