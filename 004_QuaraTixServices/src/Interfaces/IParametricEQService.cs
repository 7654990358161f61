/*
 * Contract for editing a parametric equalizer per repository id. Each filter call picks one
 * ParametricEQFilter within one ParametricEQEffect and sets its enabled state, Q factor,
 * frequency, gain or FilterType, while SetParametricEQState toggles the whole effect.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.AudioSettings.Filter;

namespace QuaraTix.Services.Interfaces
{
    public interface IParametricEQService
    {
        void SetFilterState(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, bool filterState);
        void SetFilterQFactor(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float qFactor);
        void SetFilterFrequency(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float frequency);
        void SetFilterGain(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float gain);
        void SetFilterType(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, FilterType filterType);
        void SetParametricEQState(string repositoryId, ParametricEQEffect effect, bool isEnabled);
    }
}
