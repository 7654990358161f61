using System.Globalization;
using QuaraTix.Models.Analytics;
using QuaraTix.Services.Interfaces;
using QuaraTix.Services.Services;

namespace QuaraTix.Services.EffectsServicesHelper;

/// <summary>
/// Provides helper methods for handling core behaviours that are shared between Opus and Vad settings.
/// </summary>
public static class EffectsServicesHelper
{
    /// <summary>
    /// Provides common persistence handling for an effects setting value that is keyed by VAD ID
    /// </summary>
    /// <typeparam name="TValue">The Type of the Value.</typeparam>
    /// <param name="repositoryId">The repository.</param>
    /// <param name="newValue">The new value.</param>
    /// <param name="currentValueGetter">Gets the current persisted value for the supplied vad id</param>
    /// <param name="newValueSetter">Sets the supplied value for the supplied vad id</param>
    /// <param name="settingEventID">The Analytics setting Event Id</param>
    /// <param name="analyticsService">The analytics service</param>
    public static void UpdateSettingValue<TValue>(
        string repositoryId,
        TValue newValue,
        Func<string, TValue> currentValueGetter,
        Action<string, TValue> newValueSetter,
        string settingEventID,
        IAnalyticsService analyticsService)
    {
        // The public overloads capture repositoryId, and the selector where given, into
        // parameterless delegates. Getter and setter therefore always target the same id.
        ArgumentNullException.ThrowIfNull(currentValueGetter);
        ArgumentNullException.ThrowIfNull(newValueSetter);

        UpdateSettingValue(
            repositoryId,
            newValue,
            () => currentValueGetter(repositoryId),
            () => newValueSetter(repositoryId, newValue),
            settingEventID,
            analyticsService);
    }

    /// <summary>
    /// Provides common persistence handling for an effects setting value that is keyed by VAD ID
    /// With an additional selector, e.g if we need to distinguish between opus enhanced mic and pre-processing
    /// </summary>
    /// <typeparam name="TSelector">The type of the loudness.</typeparam>
    /// <typeparam name="TValue">The Type of the Value.</typeparam>
    /// <param name="repositoryId">The repository.</param>
    /// <param name="newValue">The new value.</param>
    /// <param name="selector">Additional level of selector.</param>
    /// <param name="currentValueGetter">Gets the current persisted value for the supplied VAD id</param>
    /// <param name="newValueSetter">Sets the supplied value for the supplied VAD id</param>
    /// <param name="settingEventID">The Analytics setting Event Id</param>
    /// <param name="analyticsService">The analytics service</param>
    public static void UpdateSettingValueWithSelector<TSelector, TValue>(
        string repositoryId,
        TValue newValue,
        TSelector selector,
        Func<string, TSelector, TValue> currentValueGetter,
        Action<string, TSelector, TValue> newValueSetter,
        string settingEventID,
        IAnalyticsService analyticsService)
    {
        ArgumentNullException.ThrowIfNull(currentValueGetter);
        ArgumentNullException.ThrowIfNull(newValueSetter);

        // The selector is captured once, so the read and the write use the same selector value.
        UpdateSettingValue(
            repositoryId,
            newValue,
            () => currentValueGetter(repositoryId, selector),
            () => newValueSetter(repositoryId, selector, newValue),
            settingEventID,
            analyticsService);
    }

    /// <summary>
    /// Updates setting value and triggers analytics event
    /// </summary>
    /// <typeparam name="T">The type of the value being changed</typeparam>
    /// <param name="repositoryId">The repository identifier.</param>
    /// <param name="newValue">The new value.</param>
    /// <param name="currentValueGetter">The current value getter.</param>
    /// <param name="newValueSetter">The new value setter.</param>
    /// <param name="settingEventID">The setting event identifier.</param>
    /// <param name="analyticsService">The analytics service.</param>
    private static void UpdateSettingValue<T>(
        string repositoryId,
        T newValue,
        Func<T> currentValueGetter,
        Action newValueSetter,
        string settingEventID,
        IAnalyticsService analyticsService)
    {
        // Validation runs before the getter, so an empty repositoryId or missing analytics service
        // never reaches persistence.
        ArgumentNullException.ThrowIfNull(analyticsService);
        Validation.NotNullOrEmpty(repositoryId, nameof(repositoryId));

        var currentValue = currentValueGetter();

        // Equal values cause neither a write nor an analytics event. Equality is the value type's
        // Equals, which is reference equality for reference types that don't override it.
        if (!currentValue.Equals(newValue))
        {
            newValueSetter();
            // The event carries the old value text first, then the new one, both formatted with
            // invariant culture.
            analyticsService.Track(AnalyticsEvent.CreateVadSettingsChangeEvent(
                repositoryId,
                settingEventID,
                string.Format(CultureInfo.InvariantCulture, currentValue.ToString(), Array.Empty<object>()),
                string.Format(CultureInfo.InvariantCulture, newValue.ToString(), Array.Empty<object>())));
        }
    }
}
