namespace QuaraTix.Services.AudioSettings.ParametricEq
{
  using QuaraTix.Models.AudioSettings;
  using QuaraTix.Models.AudioSettings.Filter;

  /// <summary>
  /// Provides features for parametric equalizer customization
  /// </summary>
  public interface IParametricEqSettings
  {
    /// <summary>
    /// Sets a filter state for a given parametric EQ effect
    /// </summary>
    /// <param name="filter"><see cref="ParametricEQFilter"/> filter to be configured</param>
    /// <param name="effect"><see cref="ParametricEQEffect"/> effect to be configured</param>
    /// <param name="filterState">State to be set</param>
    void SetFilterState(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, bool filterState);

    /// <summary>
    /// Sets Q factor value for a given parametric EQ effect
    /// </summary>
    /// <param name="filter"><see cref="ParametricEQFilter"/> filter to be configured</param>
    /// <param name="effect"><see cref="ParametricEQEffect"/> effect to be configured</param>
    /// <param name="qFactor"><see cref="float"/> Q factor value</param>
    void SetFilterQFactor(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float qFactor);

    /// <summary>
    /// Sets frequency value for a given parametric EQ effect
    /// </summary>
    /// <param name="filter"><see cref="ParametricEQFilter"/> filter to be configured</param>
    /// <param name="effect"><see cref="ParametricEQEffect"/> effect to be configured</param>
    /// <param name="frequency"><see cref="float"/> frequency value</param>
    void SetFilterFrequency(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float frequency);

    /// <summary>
    /// Sets gain value for a given parametric EQ effect
    /// </summary>
    /// <param name="filter"><see cref="ParametricEQFilter"/> filter to be configured</param>
    /// <param name="effect"><see cref="ParametricEQEffect"/> effect to be configured</param>
    /// <param name="gain"><see cref="float"/> gain value</param>
    void SetFilterGain(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, float gain);

    /// <summary>
    /// Sets filter type for a given parametric EQ effect
    /// </summary>
    /// <param name="filter"><see cref="ParametricEQFilter"/> filter to be configured</param>
    /// <param name="effect"><see cref="ParametricEQEffect"/> effect to be configured</param>
    /// <param name="filterType"><see cref="FilterType"/> filter type</param>
    void SetFilterType(string repositoryId, ParametricEQFilter filter, ParametricEQEffect effect, FilterType filterType);

    /// <summary>
    /// Enables/Disables parametric EQ effect
    /// </summary>
    /// <param name="effect"><see cref="ParametricEQEffect"/> effect to be configured</param>
    /// <param name="isEnabled">Enable sate</param>
    void SetParametricEQState(string repositoryId, ParametricEQEffect effect, bool isEnabled);
  }
}
