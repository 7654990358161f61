namespace QuaraTix.Services.Services
{
    using System;
    using System.Globalization;
    using Models.Analytics;
    using Interfaces;

    /// <summary>
    /// Shared write-then-track flow for settings: write only when the value differs, then send an
    /// analytics event with the old and new values.
    /// </summary>
    public static class EffectsServicesHelper
    {
        public static void UpdateSettingValue<TValue>(
            string repositoryId,
            TValue newValue,
            Func<string, TValue> currentValueGetter,
            Action<string, TValue> newValueSetter,
            string settingEventID,
            IAnalyticsService analyticsService)
        {
            if (currentValueGetter == null)
            {
                throw new ArgumentNullException(nameof(currentValueGetter));
            }

            if (newValueSetter == null)
            {
                throw new ArgumentNullException(nameof(newValueSetter));
            }

            // Binds repositoryId into parameterless delegates for the private overload. The null
            // checks above are needed because the lambdas would otherwise fail only when invoked.
            UpdateSettingValue(
                repositoryId,
                newValue,
                () => currentValueGetter(repositoryId),
                () => newValueSetter(repositoryId, newValue),
                settingEventID,
                analyticsService);
        }

        public static void UpdateSettingValueWithSelector<TSelector, TValue>(
            string repositoryId,
            TValue newValue,
            TSelector selector,
            Func<string, TSelector, TValue> currentValueGetter,
            Action<string, TSelector, TValue> newValueSetter,
            string settingEventID,
            IAnalyticsService analyticsService)
        {
            if (currentValueGetter == null)
            {
                throw new ArgumentNullException(nameof(currentValueGetter));
            }

            if (newValueSetter == null)
            {
                throw new ArgumentNullException(nameof(newValueSetter));
            }

            // The selector is captured as well, so the getter and setter address the same
            // sub-setting.
            UpdateSettingValue(
                repositoryId,
                newValue,
                () => currentValueGetter(repositoryId, selector),
                () => newValueSetter(repositoryId, selector, newValue),
                settingEventID,
                analyticsService);
        }

        /// <summary>
        ///     Lets you update the audio redirection setting value by calling certain delegate methods
        /// </summary>
        /// <typeparam name="T">The type of the property value</typeparam>
        /// <param name="repositoryId">The ID of the repository to edit</param>
        /// <param name="newValue">The new value of the property</param>
        /// <param name="currentValueGetter">A method to get the current value of the property</param>
        /// <param name="newValueSetter">A method to set the new value of the property</param>
        /// <param name="settingEventID">The ID of the setting we are editing for an analytics event</param>
        /// <param name="analyticsService">The service used to make the analytics event</param>
        private static void UpdateSettingValue<T>(
            string repositoryId,
            T newValue,
            Func<T> currentValueGetter,
            Action newValueSetter,
            string settingEventID,
            IAnalyticsService analyticsService)
        {
            // The analytics service and repository ID are checked before the getter runs, so a bad
            // call reads and writes nothing.
            if (analyticsService == null)
            {
                throw new ArgumentNullException(nameof(analyticsService));
            }

            Validation.NotNullOrEmpty(repositoryId, nameof(repositoryId));
            var currentValue = currentValueGetter();
            // Equal values skip both the write and the event. For example, setting 5 when 5 is
            // stored leaves the store untouched and tracks nothing.
            if (currentValue.Equals(newValue))
            {
                return;
            }

            newValueSetter();

            // Tracked only after the setter returns. If the setter throws, no event is sent.
            analyticsService.Track(AnalyticsEvent.CreateVadSettingsChangeEvent(
                repositoryId,
                settingEventID,
                string.Format(CultureInfo.InvariantCulture, "{0}", currentValue),
                string.Format(CultureInfo.InvariantCulture, "{0}", newValue)));
        }
    }
}
