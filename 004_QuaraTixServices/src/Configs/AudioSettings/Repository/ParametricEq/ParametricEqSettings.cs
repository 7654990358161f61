namespace QuaraTix.Services.Configs.AudioSettings.Repository.ParametricEq
{
    using System.Globalization;
    using AudioRepository.Interfaces;
    using Models.AudioSettings;
    using static Models.AudioSettings.Filter;
    using QuaraTix.Services.Analytics;

    /// <summary>
    /// Implementation responsible to map the setting with the repository value.
    /// </summary>
    public class ParametricEqSettings : IParametricEqSettings
    {
        /// <summary>
        /// The overall equalizer state is reported under this single fixed name. The filter
        /// settings below are named per filter.
        /// </summary>
        private const string ParametricEqStateSetting = "parametricEQState";
        /// <summary>
        /// These formats are filled with the filter's enum name. For example, a filter named Band1
        /// would give "Band1State", "Band1Type", "Band1Frequency", "Band1QFactor" and "Band1Gain".
        /// </summary>
        private const string ParametricEqFilterStateSettingTemplate = "{0}State";
        private const string ParametricEqFilterTypeSettingTemplate = "{0}Type";
        private const string ParametricEqFilterFrequencySettingTemplate = "{0}Frequency";
        private const string ParametricEqFilterQfactorSettingTemplate = "{0}QFactor";
        private const string ParametricEqFilterGainSettingTemplate = "{0}Gain";
        private readonly IAudioRepository _audioRepository;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParametricEqSettings" /> class.
        /// </summary>
        /// <param name="audioRepository">The audio repository.</param>
        /// <param name="analyticsService">The analytics service.</param>
        public ParametricEqSettings(IAudioRepository audioRepository, IAnalyticsService analyticsService)
        {
            _audioRepository = audioRepository;
            _analyticsService = analyticsService;
        }

        /// <summary>
        /// Sets the state of the filter.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="effect">The effect.</param>
        /// <param name="filterState">if set to <c>true</c> [filter state].</param>
        public void SetFilterState(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, bool filterState)
        {
            // The filter is the selector handed to the updater. The effect is not passed through
            // the updater; each lambda captures it instead, so both the read and the write target
            // the same effect as this call.
            var settingName = string.Format(CultureInfo.InvariantCulture, ParametricEqFilterStateSettingTemplate, filter.ToString());
            SettingsUpdater.UpdateSettingValueWithSelector(
                repositoryId,
                filterState,
                filter,
                (repoID, selector) => _audioRepository.GetFilterState(repoID, selector, effect),
                (repoID, selector, value) => _audioRepository.SetFilterState(repoID, selector, effect, value),
                settingName,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the parametric eq filter q.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="effect">The effect.</param>
        /// <param name="qFactor">The q factor.</param>
        public void SetFilterQFactor(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float qFactor)
        {
            // The name is built with the invariant culture so it does not vary with the user's
            // locale. Only the filter name goes into it; the effect does not appear.
            var settingName = string.Format(CultureInfo.InvariantCulture, ParametricEqFilterQfactorSettingTemplate, filter.ToString());
            SettingsUpdater.UpdateSettingValueWithSelector(
                repositoryId,
                qFactor,
                filter,
                (repoID, selector) => _audioRepository.GetFilterQFactor(repoID, selector, effect),
                (repoID, selector, value) => _audioRepository.SetFilterQFactor(repoID, selector, effect, value),
                settingName,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the parametric eq filter frequency.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="effect">The effect.</param>
        /// <param name="frequency">The frequency.</param>
        public void SetFilterFrequency(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float frequency)
        {
            // Follows the same pattern as the other filter setters. The frequency is passed to the
            // repository unchanged, with no range check in this class.
            var settingName = string.Format(CultureInfo.InvariantCulture, ParametricEqFilterFrequencySettingTemplate, filter.ToString());
            SettingsUpdater.UpdateSettingValueWithSelector(
                repositoryId,
                frequency,
                filter,
                (repoID, selector) => _audioRepository.GetFilterFrequency(repoID, selector, effect),
                (repoID, selector, value) => _audioRepository.SetFilterFrequency(repoID, selector, effect, value),
                settingName,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the parametric eq filter gain.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="effect">The effect.</param>
        /// <param name="gain">The gain.</param>
        public void SetFilterGain(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float gain)
        {
            // The gain is passed to the repository unchanged. Whatever range the engine accepts is
            // not enforced here.
            var settingName = string.Format(CultureInfo.InvariantCulture, ParametricEqFilterGainSettingTemplate, filter.ToString());
            SettingsUpdater.UpdateSettingValueWithSelector(
                repositoryId,
                gain,
                filter,
                (repoID, selector) => _audioRepository.GetFilterGain(repoID, selector, effect),
                (repoID, selector, value) => _audioRepository.SetFilterGain(repoID, selector, effect, value),
                settingName,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the parametric eq filter.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="effect">The effect.</param>
        /// <param name="filterType">Type of the filter.</param>
        public void SetFilterType(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, FilterType filterType)
        {
            // The filter type is an enum value, forwarded as is to the repository for the captured
            // effect.
            var settingName = string.Format(CultureInfo.InvariantCulture, ParametricEqFilterTypeSettingTemplate, filter.ToString());
            SettingsUpdater.UpdateSettingValueWithSelector(
                repositoryId,
                filterType,
                filter,
                (repoID, selector) => _audioRepository.GetFilterType(repoID, selector, effect),
                (repoID, selector, value) => _audioRepository.SetFilterType(repoID, selector, effect, value),
                settingName,
                _analyticsService);
        }

        /// <summary>
        /// Sets the state of the parametric eq.
        /// </summary>
        /// <param name="repositoryId">The repository identifier.</param>
        /// <param name="effect">The effect.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public void SetParametricEQState(string repositoryId, ParametricEQEffect effect, bool isEnabled)
        {
            // There is no selector here, so the plain updater is used. The effect is captured by
            // both lambdas.
            SettingsUpdater.UpdateSettingValue(
                repositoryId,
                isEnabled,
                (repoID) => _audioRepository.GetParametricEQState(repoID, effect),
                (repoID, value) => _audioRepository.SetParametricEQState(repoID, effect, value),
                ParametricEqStateSetting,
                _analyticsService);
        }
    }
}
