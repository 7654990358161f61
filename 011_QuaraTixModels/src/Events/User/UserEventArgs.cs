/*
 * Event data with a user Guid, reassignable only inside this assembly.
 */
namespace QuaraTix.Models.Events.User
{
    public class UserEventArgs(Guid uuid) : EventArgs
    {
        public Guid Uuid { get; internal set; } = uuid;
    }
}
