/*
 * Declares keyed access to application settings with a SettingChanged event that listeners can
 * subscribe to.
 */
using System;
using System.Text.Json;
using GG.Logging;
using GG.Database.Entities;
using Segment;
using GG.Models.ApplicationSettings;


namespace GG.Services.ApplicationSettings
{
    public interface IApplicationSettingsService
    {
        event EventHandler<SettingChangedEventArgs> SettingChanged;
        GG.Models.ApplicationSettings.ApplicationSettings GetApplicationSettings();

        /// <summary>
        /// Set takes any object, while reads go through one getter per type: string, bool or
        /// DateTimeOffset.
        /// </summary>
        void Set(string key, object value);
        string GetString(string key);
        bool GetBool(string key);
        DateTimeOffset GetDateTimeOffset(string key);
    }
}
