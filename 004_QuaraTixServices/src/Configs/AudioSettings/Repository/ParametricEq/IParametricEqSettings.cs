/*
 * Declares per-filter setters for a parametric EQ. Each call is addressed by repositoryId, the
 * ParametricEQFilter and the ParametricEQEffect. A separate call switches the whole effect on or
 * off.
 */
using QuaraTix.Models.AudioSettings;
using static QuaraTix.Models.AudioSettings.Filter;

namespace QuaraTix.Services.Configs.AudioSettings.Repository.ParametricEq;

public interface IParametricEqSettings
{
    void SetFilterState(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, bool filterState);

    void SetFilterQFactor(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float qFactor);

    void SetFilterFrequency(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float frequency);

    void SetFilterGain(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float gain);

    /// <summary>
    /// FilterType comes from the static import of Filter, so it is the type nested in that class.
    /// </summary>
    void SetFilterType(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, FilterType filterType);

    void SetParametricEQState(string repositoryId, ParametricEQEffect effect, bool isEnabled);
}
