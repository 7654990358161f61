/*
 * Onboarding flow: initialize, check completion, finish with a chosen device per role, configure
 * redirections, and signal OnboardingFinished.
 */
using System;
using System.Collections.Generic;
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Onboarding;

public interface IOnboardingService
{
    void Initialize();
    bool IsOnboardingFinished();
    void FinishOnboarding(IDictionary<DeviceRole, string> devices);
    void ConfigureRedirections();
    event EventHandler OnboardingFinished;
}
