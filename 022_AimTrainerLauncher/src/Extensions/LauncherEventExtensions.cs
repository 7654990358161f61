using System.Text.Json;
using AimTrainer.Launcher.Analytics;

namespace AimTrainer.Launcher.Extensions
{
    public static class LauncherEventExtensions
    {
        /// <summary>
        /// Serializes the event as its own type, so the members of a derived event are sent too.
        /// </summary>
        public static string ToJson(this LauncherEvent launcherEvent)
        {
            return JsonSerializer.Serialize(launcherEvent, launcherEvent.GetType());
        }
    }
}
