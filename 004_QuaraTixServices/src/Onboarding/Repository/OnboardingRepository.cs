/*
 * Maps the ONBOARDING_FINISHED key/value setting to a boolean. Every read and write goes to the
 * key/value service, and no value is cached.
 */
using System;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.Onboarding.Repository
{
    public class OnboardingRepository: IOnboardingRepository
    {
        private const string OnboardingFinishedSetting = "ONBOARDING_FINISHED";
        
        private readonly IKeyValueService _keyValueService;

        public OnboardingRepository(IKeyValueService keyValueService)
        {
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
        }
        
        public bool IsOnboardingFinished
        {
            get => GetOnboardingFinishedSettingValue();
            set => SetOnboardingFinished(value);
        }

        private bool GetOnboardingFinishedSettingValue()
        {
            var setting = _keyValueService.GetSetting(OnboardingFinishedSetting);

            if (setting != null)
            {
                // bool.Parse accepts "True" or "False" in any casing, with surrounding whitespace
                // allowed, and throws FormatException for anything else.
                return bool.Parse(setting.Value);
            }
            
            // A missing row is treated as an error here, not as false, unlike the other flag
            // repositories.
            throw new InvalidOperationException("onboarding finished key doesn't exists in Sonar database");
        }

        private void SetOnboardingFinished(bool isFinished)
        {
            // Update fails with a DataException if the row does not already exist.
            _keyValueService.Update(OnboardingFinishedSetting, isFinished.ToString());
        }
    }
}
