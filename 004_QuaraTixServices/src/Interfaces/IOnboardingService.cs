using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Onboarding;
using System;
using System.Collections.Generic;

namespace QuaraTix.Services.Interfaces
{
    /// <summary>
    /// Runs first-time setup for devices and redirections.
    /// </summary>
    public interface IOnboardingService
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Determines whether the onboarding is finished.
        /// </summary>
        /// <returns>True if is the onboarding is finished; false otherwise</returns>
        bool IsOnboardingFinished();

        /// <summary>
        /// Finishes the onboarding.
        /// </summary>
        /// <param name="devices">The list of chosen devices for each role.</param>
        void FinishOnboarding(IDictionary<DeviceRole, string> devices);

        /// <summary>
        /// Configures the lists of redirection.
        /// </summary>
        void ConfigureRedirections();

        /// <summary>
        /// Gets the preferred SteelSeries audio device.
        /// </summary>
        SteelSeriesAudioDevice GetPreferredSteelSeriesDevice(string deviceName = "");

        /// <summary>
        /// An event that notifies that the onboarding is finished and user can act on sonar application.
        /// </summary>
        event EventHandler OnboardingFinished;
    }
}
