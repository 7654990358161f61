/*
 * Event data with a sub-app name, reassignable only inside this assembly.
 */
namespace QuaraTix.Models.Events.SubApps
{
    public class SubAppsEventArgs(string subAppName) : EventArgs
    {
        public string SubAppName { get; internal set; } = subAppName;
    }
}
