/*
 * Declares parametric equalizer setters keyed by repository id and effect: per-filter on/off
 * state, Q factor, frequency, gain and filter type, plus one switch that enables the whole
 * equalizer for an effect. Each filter call names both the filter and the effect it belongs to.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.AudioSettings.Filter;

namespace QuaraTix.Services.AudioSettings
{
    public interface IParametricEqSettings
    {
        void SetFilterState(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, bool filterState);
        void SetFilterQFactor(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float qFactor);
        void SetFilterFrequency(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float frequency);
        void SetFilterGain(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float gain);
        void SetFilterType(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, FilterType filterType);
        void SetParametricEQState(string repositoryId, ParametricEQEffect effect, bool isEnabled);
    }
}
