/*
 * Persists whether onboarding has finished as a single flag.
 */
namespace QuaraTix.Services.Onboarding.Repository;

public interface IOnboardingRepository
{   
    bool IsOnboardingFinished { get; set; }
}
