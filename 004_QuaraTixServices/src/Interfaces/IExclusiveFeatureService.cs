/*
 * Declares a check of whether a given feature is unlocked.
 */
using QuaraTix.Models.AudioDeviceMetadata;

namespace QuaraTix.Services.Interfaces
{
    public interface IExclusiveFeatureService
    {
        bool IsUnlocked(Feature feature);
    }
}
