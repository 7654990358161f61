/*
 * Pairs a named callback with a timeout span for shutdown handling.
 */
namespace QuaraTix.Models.Shutdown
{
    public class ShutdownEvent
    {
        public string Name { get; set; }
        public Action Callback { get; set; }
        public TimeSpan Timeout { get; set; }
    }
}
