/*
 * Writes a device setting only when it differs from the stored value, and records each real change
 * as an analytics event. The two public overloads wrap a plain getter and setter, or a getter and
 * setter keyed by a selector such as a channel, into parameterless closures bound to the
 * repository id. They then pass these to one private core. The core reads the current value,
 * compares it with the new one, and on a difference writes it and tracks the old and new values as
 * invariant-culture strings.
 */
using QuaraTix.Services.Analytics;
using System;

namespace QuaraTix.Services.Configs.AudioSettings.Repository
{
    public static class SettingsUpdater
    {
        public static void UpdateSettingValue<TValue>(
            string repositoryId,
            TValue newValue,
            Func<string, TValue> currentValueGetter, 
            Action<string, TValue> newValueSetter,
            string settingEventID,
            IAnalyticsService analyticsService)
        {
            ArgumentNullException.ThrowIfNull(currentValueGetter, nameof(currentValueGetter));
            ArgumentNullException.ThrowIfNull(newValueSetter, nameof(newValueSetter));

            // The caller's delegates are null-checked before being wrapped, because the wrapping
            // lambdas themselves are never null and the core could not detect a missing delegate.
            UpdateSettingValue(repositoryId, newValue, 
                currentValueGetter: () => currentValueGetter.Invoke(repositoryId), 
                newValueSetter: () => newValueSetter.Invoke(repositoryId, newValue), 
                settingEventID, analyticsService);
        }

        /// <summary>
        /// The selector is captured with the repository id, so the value is read and written for
        /// the same key. For example, the same selector is passed to both the getter and the
        /// setter.
        /// </summary>
        public static void UpdateSettingValueWithSelector<TSelector, TValue>(
            string repositoryId,
            TValue newValue,
            TSelector selector,
            Func<string, TSelector, TValue> currentValueGetter,
            Action<string, TSelector, TValue> newValueSetter,
            string settingEventID,
            IAnalyticsService analyticsService)
        {
            ArgumentNullException.ThrowIfNull(currentValueGetter, nameof(currentValueGetter));
            ArgumentNullException.ThrowIfNull(newValueSetter, nameof(newValueSetter));

            UpdateSettingValue(repositoryId, newValue,
                currentValueGetter: () => currentValueGetter.Invoke(repositoryId, selector),
                newValueSetter: () => newValueSetter.Invoke(repositoryId, selector, newValue),
                settingEventID, analyticsService);
        }

        private static void UpdateSettingValue<T>(
            string repositoryId, 
            T newValue, 
            Func<T> currentValueGetter, 
            Action newValueSetter,
            string settingEventID,
            IAnalyticsService analyticsService)
        {
            // The analytics service and the repository id are validated here, before the getter
            // runs, so a null or empty id fails before any store access.
            ArgumentNullException.ThrowIfNull(analyticsService, nameof(analyticsService));
            ArgumentException.ThrowIfNullOrEmpty(repositoryId, nameof(repositoryId));

            T currentValue = currentValueGetter.Invoke();
            // When the values are equal, nothing is written and no event is tracked.
            if (currentValue.Equals(newValue) == false)
            {
                // The setter runs before tracking, so an exception from the setter means no change
                // event is recorded.
                newValueSetter.Invoke();
                // The invariant-culture formatting keeps values identical across locales. For
                // example, 0.5 is always recorded as "0.5" rather than "0,5".
                analyticsService.Track(Models.Analytics.AnalyticsEvent.CreateVadSettingsChangeEvent(
                                            repositoryId, settingEventID,
                                            string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", currentValue),
                                            string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", newValue)));
            }
        }
    }
}
