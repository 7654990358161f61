namespace QuaraTix.Services.AudioDeviceRouting.RoutingWatcher
{
  using System;
  using QuaraTix.Models.Events.AudioSessions;

  /// <summary>
  /// Provides features to monitor audio sessions [lost - restore] after that an audio device has disappeared for a short amount of time
  /// <para>
  /// For example when a user resumes an Android device from mtp or file transfer mode to phone's functions
  /// audio scenario will be altered and some process will play on unwanted output device
  /// </para>
  /// <para>
  /// Usually after several seconds of its running, the Audio Routing feature fires up to replace "off target" audio devices
  /// </para>
  /// <para>
  /// With this watcher all you have to do is listen through the dedicated event and retrieve needed parameters to re-route
  /// the audio session
  /// </para>
  /// </summary>
  public interface IRoutingWatcher
  {
    /// <summary>
    /// Occurs when audio session is closed for a specified duration time and not restored 
    /// on intended target device id.
    /// <para>
    /// This event can be filtered using specific process id.
    /// </para>
    /// </summary>
    public event EventHandler<AudioSessionRoutedEventArgs> AudioSessionRouted;
  }
}
