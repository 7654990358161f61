/*
 * Declares audio setup and the enabling or disabling of the virtual audio devices.
 */
namespace QuaraTix.Services.Interfaces
{
    public interface IAudioInitializationService
    {
        void Initialize();

        void ActivateAndDefaultVads();

        void DisableVads();
    }
}
