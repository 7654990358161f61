/*
 * Declares storage for routing usage counters in a string-keyed dictionary, string lists of
 * excluded and error-prone processes, and routing error records kept per process id.
 */
using QuaraTix.Models.AppsRoutingUsages;
using QuaraTix.Models.AudioSettings;
using System.Collections.Generic;

namespace QuaraTix.Services.AudioDeviceRouting.Repository;

public interface IAudioDeviceRoutingRepository
{
    Dictionary<string, AppsRoutingUsage> Usages { get; }

    /// <summary>
    /// count defaults to 1 when omitted.
    /// </summary>
    void IncrementUsage(DeviceRole role, DeviceRole fromRole, int count = 1);

    void SaveUsages();

    void ResetUsages();

    List<string> GetExcludedProcesses();

    List<string> GetErrorProneProcesses();

    bool HasRoutingError(int processId);

    void StoreRoutingError(int processId);
}
