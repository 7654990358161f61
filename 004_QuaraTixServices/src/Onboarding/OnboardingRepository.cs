/*
 * Stores the onboarding-finished flag as the string value of the ONBOARDING_FINISHED key in the
 * key-value service. Reading throws InvalidOperationException when the key is absent. Writing
 * calls Update and never Insert, so the key must already exist.
 */
using QuaraTix.Services.Interfaces;

namespace QuaraTix.Services.Onboarding
{
    /// <summary>
    ///     Repository class for onboarding tips data
    /// </summary>
    public class OnboardingRepository : IOnboardingRepository
    {
        private const string OnboardingFinishedSetting = "ONBOARDING_FINISHED";

        private readonly IKeyValueService _keyValueService;

        /// <summary>
        ///     Create instance of <see cref="OnboardingRepository" />
        /// </summary>
        /// <param name="keyValueService">Key value service instance</param>
        public OnboardingRepository(IKeyValueService keyValueService)
        {
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        }

        /// <inheritdoc />
        public bool IsOnboardingFinished
        {
            get => GetOnboardingFinishedSettingValue();
            set => SetOnboardingFinished(value);
        }

        private bool GetOnboardingFinishedSettingValue()
        {
            var setting = _keyValueService.GetSetting(OnboardingFinishedSetting);

            if (setting == null)
            {
                throw new InvalidOperationException("onboarding finished key doesn't exists in Sonar database");
            }

            // bool.Parse accepts true or false in any letter case and throws FormatException for
            // any other text.
            return bool.Parse(setting.Value);
        }

        private void SetOnboardingFinished(bool isFinished)
        {
            // bool.ToString gives True or False, which the getter's bool.Parse reads back.
            _keyValueService.Update(OnboardingFinishedSetting, isFinished.ToString());
        }
    }
}
