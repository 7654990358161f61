/*
 * Pushes a parametric EQ model into the injected EQ settings service for one repository id and
 * effect. It first writes the overall enabled flag, then handles Filter1 through Filter10 in
 * order, making five setter calls for each filter. The class holds only the service reference and
 * keeps no state between calls. Validation covers the repository id and the model itself, but not
 * the individual filter objects.
 */
using QuaraTix.Services.AudioSettings;
using ParametricEqName = QuaraTix.Models.AudioSettings.ParametricEQ;


namespace QuaraTix.Services.Configs
{
    public class CommonConfigSettings : ICommonConfigSettings
    {
        private readonly IParametricEqSettings _parametricEqSettings;

        public CommonConfigSettings(IParametricEqSettings parametricEQService)
        {
            _parametricEqSettings = parametricEQService ?? throw new System.ArgumentNullException(nameof(parametricEQService));
        }

        public void ApplyParametricEqSettings(
            string repositoryId,
            Models.AudioSettings.ParametricEQEffect effect,
            ParametricEqName parametricEQ)
        {
            // Whitespace-only ids are rejected as well as null or empty ones, but all of them are
            // reported as ArgumentNullException rather than ArgumentException.
            if (string.IsNullOrWhiteSpace(repositoryId))
            {
                throw new System.ArgumentNullException(nameof(repositoryId));
            }

            if (parametricEQ is null)
            {
                throw new System.ArgumentNullException(nameof(parametricEQ));
            }

            // The overall flag is written first, and all ten filters are still written afterwards
            // even when IsEnabled is false, so a disabled EQ keeps its filter values.
            _parametricEqSettings.SetParametricEQState(repositoryId, effect, parametricEQ.IsEnabled);

            // Each model property is paired with the enum value naming its slot; the enum alone
            // chooses the target, so mismatching a pair would write one filter's values into
            // another slot.
            SetParametricEQForFilter(repositoryId, Models.AudioSettings.ParametricEQFilter.Filter1, parametricEQ.Filter1, effect);
            SetParametricEQForFilter(repositoryId, Models.AudioSettings.ParametricEQFilter.Filter2, parametricEQ.Filter2, effect);
            SetParametricEQForFilter(repositoryId, Models.AudioSettings.ParametricEQFilter.Filter3, parametricEQ.Filter3, effect);
            SetParametricEQForFilter(repositoryId, Models.AudioSettings.ParametricEQFilter.Filter4, parametricEQ.Filter4, effect);
            SetParametricEQForFilter(repositoryId, Models.AudioSettings.ParametricEQFilter.Filter5, parametricEQ.Filter5, effect);
            SetParametricEQForFilter(repositoryId, Models.AudioSettings.ParametricEQFilter.Filter6, parametricEQ.Filter6, effect);
            SetParametricEQForFilter(repositoryId, Models.AudioSettings.ParametricEQFilter.Filter7, parametricEQ.Filter7, effect);
            SetParametricEQForFilter(repositoryId, Models.AudioSettings.ParametricEQFilter.Filter8, parametricEQ.Filter8, effect);
            SetParametricEQForFilter(repositoryId, Models.AudioSettings.ParametricEQFilter.Filter9, parametricEQ.Filter9, effect);
            SetParametricEQForFilter(repositoryId, Models.AudioSettings.ParametricEQFilter.Filter10, parametricEQ.Filter10, effect);
        }

        private void SetParametricEQForFilter(
            string repositoryId,
            Models.AudioSettings.ParametricEQFilter filter,
            Models.AudioSettings.Filter data,
            Models.AudioSettings.ParametricEQEffect effect)
        {
            // State, Q factor, frequency, gain and type are set through separate calls in this
            // order; if one throws, this method does nothing to undo the calls already made.
            _parametricEqSettings.SetFilterState(repositoryId, filter, effect, data.IsEnabled);
            _parametricEqSettings.SetFilterQFactor(repositoryId, filter, effect, data.QFactor);
            _parametricEqSettings.SetFilterFrequency(repositoryId, filter, effect, data.Frequency);
            _parametricEqSettings.SetFilterGain(repositoryId, filter, effect, data.Gain);
            _parametricEqSettings.SetFilterType(repositoryId, filter, effect, data.Type);
        }
    }
}
