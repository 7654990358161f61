/*
 * Applies a parametric EQ configuration for a given effect to one repository, writing through the
 * parametric EQ settings service. The overall enable state is written first, then each of the ten
 * filters from Filter1 to Filter10. For every filter, the state, Q factor, frequency, gain and
 * type are written in that order.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.AudioSettings.ParametricEq;

namespace QuaraTix.Services.Configs.VadConfigSettings.CommonConfigSettings
{
    /// <summary>
    /// RenderConfigSettings calls this with the Render effect for the device it configures.
    /// </summary>
    public class CommonConfigSettings : ICommonConfigSettings
    {
        private readonly IParametricEqSettings _parametricEqSettings;

        public CommonConfigSettings(IParametricEqSettings parametricEQService)
        {
            _parametricEqSettings = parametricEQService ?? throw new ArgumentNullException(nameof(parametricEQService));
        }

        /// <inheritdoc/>
        public void ApplyParametricEqSettings(string repositoryId, ParametricEQEffect effect, ParametricEQ parametricEQ)
        {
            // A null, empty or whitespace id is rejected with ArgumentNullException before any
            // setting is written. A null parametricEQ likewise fails before the first write.
            if (string.IsNullOrWhiteSpace(repositoryId))
            {
                throw new ArgumentNullException(nameof(repositoryId));
            }

            ArgumentNullException.ThrowIfNull(parametricEQ, nameof(parametricEQ));

            // Filter values are written below whether or not the EQ is enabled, so a disabled EQ
            // still has its filter values sent to the settings service.
            _parametricEqSettings.SetParametricEQState(repositoryId, effect, parametricEQ.IsEnabled);

            SetParametricEQForFilter(repositoryId, ParametricEQFilter.Filter1, parametricEQ.Filter1, effect);
            SetParametricEQForFilter(repositoryId, ParametricEQFilter.Filter2, parametricEQ.Filter2, effect);
            SetParametricEQForFilter(repositoryId, ParametricEQFilter.Filter3, parametricEQ.Filter3, effect);
            SetParametricEQForFilter(repositoryId, ParametricEQFilter.Filter4, parametricEQ.Filter4, effect);
            SetParametricEQForFilter(repositoryId, ParametricEQFilter.Filter5, parametricEQ.Filter5, effect);
            SetParametricEQForFilter(repositoryId, ParametricEQFilter.Filter6, parametricEQ.Filter6, effect);
            SetParametricEQForFilter(repositoryId, ParametricEQFilter.Filter7, parametricEQ.Filter7, effect);
            SetParametricEQForFilter(repositoryId, ParametricEQFilter.Filter8, parametricEQ.Filter8, effect);
            SetParametricEQForFilter(repositoryId, ParametricEQFilter.Filter9, parametricEQ.Filter9, effect);
            SetParametricEQForFilter(repositoryId, ParametricEQFilter.Filter10, parametricEQ.Filter10, effect);
        }

        /// <summary>
        /// Sets parametric EQ state for a specific filter.
        /// </summary>
        /// <param name="repositoryId">The ID of the repository containing the filter.</param>
        /// <param name="filter">The filter to apply the settings for.</param>
        /// <param name="data">The filter data to apply.</param>
        /// <param name="effect">The parametric EQ effect to use.</param>
        private void SetParametricEQForFilter(string repositoryId, ParametricEQFilter filter, Filter data, ParametricEQEffect effect)
        {
            // Five separate writes per filter, so one Apply call makes fifty filter writes plus
            // the single state write.
            _parametricEqSettings.SetFilterState(repositoryId, filter, effect, data.IsEnabled);
            _parametricEqSettings.SetFilterQFactor(repositoryId, filter, effect, data.QFactor);
            _parametricEqSettings.SetFilterFrequency(repositoryId, filter, effect, data.Frequency);
            _parametricEqSettings.SetFilterGain(repositoryId, filter, effect, data.Gain);
            _parametricEqSettings.SetFilterType(repositoryId, filter, effect, data.Type);
        }
    }
}
