namespace QuaraTix.Services.AudioDeviceRouting
{
  using System.Collections.Generic;
  using QuaraTix.Models.AppsRoutingUsages;
  using QuaraTix.Models.AudioSettings;
  
  /// <summary>
  /// Provides features for device routing management
  /// </summary>
  public interface IAudioDeviceRoutingRepository
  {
    /// <summary>
    /// The live dictionary held by the repository; changes made through it are stored only when
    /// SaveUsages is called.
    /// </summary>
    Dictionary<string, AppsRoutingUsage> Usages { get; }

    /// <summary>
    /// Increments usage count
    /// </summary>
    /// <param name="role">The role to increment usage to</param>
    /// <param name="fromRole">The role from which apps come from</param>
    /// <param name="count">Count to increment</param>
    void IncrementUsage(DeviceRole role, DeviceRole fromRole, int count = 1);

    /// <summary>
    /// Saves usage data to persistent storage
    /// </summary>
    void SaveUsages();

    /// <summary>
    /// Resets usage counters
    /// </summary>
    void ResetUsages();

    /// <summary>
    /// Retrieves a list of processes that are excluded from the routing
    /// </summary>
    /// <returns><see cref="List{T}"/> of process names</returns>
    public List<string> GetExcludedProcesses();

    /// <summary>
    /// Retrieves a list of processes known to have routing issues and that needs special treatments
    /// </summary>
    /// <returns><see cref="List{T}"/> of process names</returns>
    List<string> GetErrorProneProcesses();

    /// <summary>
    /// Determines whether a process has issues with audio session with the specified id
    /// </summary>
    /// <param name="processId">Process id to check</param>
    /// <returns><c>true</c> is session has issue, <c>false</c> otherwise</returns>
    public bool HasRoutingError(int processId);

    /// <summary>
    /// Used to store the id of process that has issues with audio session routing
    /// </summary>
    /// <param name="processId">Process id</param>
    public void StoreRoutingError(int processId);
  }
}
