namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Handles events from actions between Register and Unregister.
    /// </summary>
    public interface IEventActionHandlerService
    {
        /// <summary>
        /// Register this instance and subscribe to the events of interest.
        /// </summary>
        void Register();

        /// <summary>
        /// The unregister
        /// </summary>
        void Unregister();
    }
}
