using QuaraTix.Interop.Services.WindowsAPI;

namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI
{
    public interface IAudioPolicyConfigFactory
    {
        /// <summary>
        /// Null when the proxy for this build cannot be created.
        /// </summary>
        IAudioPolicyConfigProxy GetAudioPolicyConfig(RtlOsVersionInfoEx versionInfo);
    }
}
