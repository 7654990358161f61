namespace QuaraTix.Services.Onboarding
{
    /// <summary>
    /// Represents a repository for storing and retrieving the after first launch flag.
    /// </summary>
    public interface IOnboardingRepository
    {
        /// <summary>
        /// Persisted flag; once set to true, onboarding is treated as complete.
        /// </summary>
        bool IsOnboardingFinished { get; set; }
    }
}
