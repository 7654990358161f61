/*
 * Pushes a complete parametric EQ configuration for one repository and effect into the EQ settings
 * store. The overall enabled state is written first, then filters 1 to 10 in order, each through
 * the same five setters.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.Configs.AudioSettings.Repository.ParametricEq;

namespace QuaraTix.Services.Configs.AudioSettings.CommonConfigSettings;

public class CommonConfigSettings : ICommonConfigSettings
{
    private readonly IParametricEqSettings _parametricEqSettings;

    public CommonConfigSettings(IParametricEqSettings parametricEQService)
    {
        if (parametricEQService == null)
        {
            throw new ArgumentNullException(nameof(parametricEQService));
        }

        _parametricEqSettings = parametricEQService;
    }

    public void ApplyParametricEqSettings(
        string repositoryId, ParametricEQEffect effect, ParametricEQ parametricEQ)
    {
        // Blank or whitespace-only ids are rejected with ArgumentNullException, not just null
        // ones.
        if (String.IsNullOrWhiteSpace(repositoryId))
        {
            throw new ArgumentNullException(nameof(repositoryId));
        }

        ArgumentNullException.ThrowIfNull(parametricEQ);

        // The overall state is written before the filters, and every filter is still written even
        // when the EQ is disabled.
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
    /// Writes state, Q factor, frequency, gain and type, in that order. data is dereferenced
    /// without a check, so every FilterN must be non-null.
    /// </summary>
    private void SetParametricEQForFilter(
        string repositoryId, ParametricEQFilter filter, Filter data, ParametricEQEffect effect)
    {
        _parametricEqSettings.SetFilterState(repositoryId, filter, effect, data.IsEnabled);
        _parametricEqSettings.SetFilterQFactor(repositoryId, filter, effect, data.QFactor);
        _parametricEqSettings.SetFilterFrequency(repositoryId, filter, effect, data.Frequency);
        _parametricEqSettings.SetFilterGain(repositoryId, filter, effect, data.Gain);
        _parametricEqSettings.SetFilterType(repositoryId, filter, effect, data.Type);
    }
}
