/*
 * Applies user changes to parametric equalizer settings of a repository entry through the shared
 * static helpers imported from EffectsServicesHelper. Per-filter setters build a setting name by
 * inserting the filter's ToString text into a template, then call UpdateSettingValueWithSelector
 * with the filter as selector and delegates that read and write that filter on IAudioRepository
 * for the given effect. The whole-equalizer on/off switch uses the plain UpdateSettingValue with a
 * fixed name instead. No state is kept beyond the two injected services.
 */
namespace QuaraTix.Services.AudioSettings.ParametricEq
{
    using System;
    using System.Globalization;
    using AudioRepository.Interfaces;
    using Interfaces;
    using Models.AudioSettings;
    using Interfaces;
    using static EffectsServicesHelper.EffectsServicesHelper;

    /// <summary>
    /// Wrap the business logic that handle the Iequalizer settings.
    /// </summary>
    public class ParametricEqSettings : IParametricEqSettings
    {
        /// <summary>
        /// Fixed name that does not include the effect, so the state of every ParametricEQEffect is
        /// passed to the helper under this same key.
        /// </summary>
        private const string ParametricEqStateSetting = "parametricEQState";

        /// <summary>
        /// Templates take the filter's ToString text as {0}; a filter printing as F yields FState,
        /// FType, FFrequency, FQFactor or FGain.
        /// </summary>
        private const string ParametricEqFilterStateSettingTemplate = "{0}State";
        private const string ParametricEqFilterTypeSettingTemplate = "{0}Type";
        private const string ParametricEqFilterFrequencySettingTemplate = "{0}Frequency";
        private const string ParametricEqFilterQfactorSettingTemplate = "{0}QFactor";
        private const string ParametricEqFilterGainSettingTemplate = "{0}Gain";

        private readonly IAudioRepository _audioRepository;
        private readonly IAnalyticsService _analyticsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParametricEqSettings"/> class.
        /// </summary>
        /// <param name="audioRepository">Where the selected audio settings are lying.</param>
        /// <param name="analyticsService">Analytics for user changed values.</param>
        public ParametricEqSettings(IAudioRepository audioRepository, IAnalyticsService analyticsService)
        {
            // Stored without null checks; a null service would only fail once the helper or a
            // delegate uses it.
            _audioRepository = audioRepository;
            _analyticsService = analyticsService;
        }

        /// <inheritdoc/>
        public void SetFilterState(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, bool filterState)
        {
            // Invariant culture keeps the formatted name independent of the current thread
            // culture; the effect is not part of the name, so the same filter on different effects
            // maps to one setting name.
            var itemSetting = string.Format(CultureInfo.InvariantCulture, ParametricEqFilterStateSettingTemplate, filter.ToString());
            // filter travels as the selector that both delegates receive, while effect is captured
            // by the closures, so the helper never gets the effect as an argument.
            UpdateSettingValueWithSelector(repositoryId, filterState, filter, (repoID, selector) => _audioRepository.GetFilterState(repoID, selector, effect), (repoID, selector, value) =>
            {
                _audioRepository.SetFilterState(repoID, selector, effect, value);
            }, itemSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetFilterQFactor(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float qFactor)
        {
            var itemSetting = string.Format(CultureInfo.InvariantCulture, ParametricEqFilterQfactorSettingTemplate, filter.ToString());
            UpdateSettingValueWithSelector(repositoryId, qFactor, filter, (repoID, selector) => _audioRepository.GetFilterQFactor(repoID, selector, effect), (repoID, selector, value) =>
            {
                _audioRepository.SetFilterQFactor(repoID, selector, effect, value);
            }, itemSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetFilterFrequency(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float frequency)
        {
            var itemSetting = string.Format(CultureInfo.InvariantCulture, ParametricEqFilterFrequencySettingTemplate, filter.ToString());
            UpdateSettingValueWithSelector(repositoryId, frequency, filter, (repoID, selector) => _audioRepository.GetFilterFrequency(repoID, selector, effect), (repoID, selector, value) =>
            {
                _audioRepository.SetFilterFrequency(repoID, selector, effect, value);
            }, itemSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetFilterGain(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float gain)
        {
            var itemSetting = string.Format(CultureInfo.InvariantCulture, ParametricEqFilterGainSettingTemplate, filter.ToString());
            UpdateSettingValueWithSelector(repositoryId, gain, filter, (repoID, selector) => _audioRepository.GetFilterGain(repoID, selector, effect), (repoID, selector, value) =>
            {
                _audioRepository.SetFilterGain(repoID, selector, effect, value);
            }, itemSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetFilterType(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, Models.AudioSettings.Filter.FilterType filterType)
        {
            // filterType has the enum type from Models.AudioSettings.Filter, so the generic helper
            // is called with that enum instead of a float or bool.
            var itemSetting = string.Format(CultureInfo.InvariantCulture, ParametricEqFilterTypeSettingTemplate, filter.ToString());
            UpdateSettingValueWithSelector(repositoryId, filterType, filter, (repoID, selector) => _audioRepository.GetFilterType(repoID, selector, effect), (repoID, selector, value) =>
            {
                _audioRepository.SetFilterType(repoID, selector, effect, value);
            }, itemSetting, _analyticsService);
        }

        /// <inheritdoc/>
        public void SetParametricEQState(string repositoryId, ParametricEQEffect effect, bool isEnabled)
        {
            // The only setter here without a selector, because no filter is involved; effect is
            // again captured by both lambdas rather than passed to the helper.
            UpdateSettingValue(repositoryId, isEnabled, (repoID) => _audioRepository.GetParametricEQState(repoID, effect), (repoID, value) => _audioRepository.SetParametricEQState(repoID, effect, value), ParametricEqStateSetting, _analyticsService);
        }
    }
}
