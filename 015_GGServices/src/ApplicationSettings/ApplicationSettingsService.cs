/*
 * Keeps an in-memory ApplicationSettings object in step with string rows in the settings table. A
 * static constructor reflects once over the public properties to map each attribute's database key
 * to a property name and type. Each instance fills the cache with attribute defaults, then
 * overlays the values from the database that parse. Set validates the value's type, writes the
 * row, updates the cache, raises SettingChanged and broadcasts to all socket connections, all
 * under one lock. Typed getters read the cache and return a fallback value for an unknown key or
 * the wrong type.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using GG.Database.Entities;
using GG.Models.ApplicationSettings;
using GG.Models.Attributes;
using GG.Services.EventManager;
using GG.Services.Socket.Server;
using GG.Models.WebSocket.Events;
using SteelSeries.GG.Logging;
using System.Reflection;

namespace GG.Services.ApplicationSettings;

/// <summary>
/// Value carries the typed object given to Set, not the string written to the database.
/// </summary>
public class SettingChangedEventArgs : EventArgs
{
    public required string Key { get; set; }
    public required object Value { get; set; }
}

public class ApplicationSettingsService : IApplicationSettingsService
{
    private readonly IApplicationSettingsRepository _applicationSettingsRepository;
    private readonly IEventManagerService _eventManagerService;
    private readonly ILogger _logger;
    public event EventHandler<SettingChangedEventArgs>? SettingChanged;

    private static readonly Type s_applicationSettingsType;
    /// <summary>
    /// Maps database key to the property's declared type. Set and the getters use it to reject a
    /// value or read of the wrong type.
    /// </summary>
    private static readonly ReadOnlyDictionary<string, Type> s_settingsTypes;
    /// <summary>
    /// Maps database key to property name. Any key missing here is treated as unknown in loading,
    /// Set and the getters.
    /// </summary>
    private static readonly ReadOnlyDictionary<string, string> s_settingKeyToPropName;

    static ApplicationSettingsService()
    {
        s_applicationSettingsType = typeof(Models.ApplicationSettings.ApplicationSettings);
        var types = new Dictionary<string, Type>();
        var keys = new Dictionary<string, string>();
        // Only the first setting attribute on a property counts because of the breaks, and a
        // property with none gets no key. If two properties share a DatabaseKey, the later one
        // overwrites the earlier entry.
        foreach (var propInfo in s_applicationSettingsType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            foreach (var attribute in Attribute.GetCustomAttributes(propInfo))
            {
                if (attribute is AppSettingStringAttribute stringAttribute)
                {
                    types[stringAttribute.DatabaseKey] = propInfo.PropertyType;
                    keys[stringAttribute.DatabaseKey] = propInfo.Name;
                    break;
                }
                else if (attribute is AppSettingBoolAttribute boolAttribute)
                {
                    types[boolAttribute.DatabaseKey] = propInfo.PropertyType;
                    keys[boolAttribute.DatabaseKey] = propInfo.Name;
                    break;
                }
                else if (attribute is AppSettingDateTimeAttribute dateTimeAttribute)
                {
                    types[dateTimeAttribute.DatabaseKey] = propInfo.PropertyType;
                    keys[dateTimeAttribute.DatabaseKey] = propInfo.Name;
                    break;
                }
            }
        }
        s_settingsTypes = new ReadOnlyDictionary<string, Type>(types);
        s_settingKeyToPropName = new ReadOnlyDictionary<string, string>(keys);
    }

    private readonly object _cacheLock = new object();
    /// <summary>
    /// The single cache instance. GetApplicationSettings hands out this same object.
    /// </summary>
    private readonly GG.Models.ApplicationSettings.ApplicationSettings _cachedSettings = new();


    public ApplicationSettingsService(IApplicationSettingsRepository applicationSettingsRepository,
        IEventManagerService eventManagerService,
        ILogger logger)
    {
        _applicationSettingsRepository = applicationSettingsRepository ?? throw new ArgumentNullException(nameof(applicationSettingsRepository));
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Defaults must come first, so any key that is missing or unparsable in the database keeps
        // its default.
        SetDefaultsForCache();
        InitializeCacheFromDB();
    }

    /// <summary>
    /// Throws during construction if any public property has a type other than string, bool or
    /// DateTimeOffset, or has no setting attribute. So every public property must carry one.
    /// </summary>
    private void SetDefaultsForCache()
    {
        foreach (var propInfo in s_applicationSettingsType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            bool foundDefault = false;
            if (propInfo.PropertyType != typeof(string) &&
                propInfo.PropertyType != typeof(bool) &&
                propInfo.PropertyType != typeof(DateTimeOffset))
            {
                throw new ArgumentException("'" + propInfo.Name + "' has an unspported data type");
            }

            foreach (var attribute in Attribute.GetCustomAttributes(propInfo))
            {
                if (attribute is AppSettingStringAttribute stringAttribute)
                {
                    foundDefault = true;
                    propInfo.SetValue(_cachedSettings, stringAttribute.DefaultValue);
                    break;
                }
                else if (attribute is AppSettingBoolAttribute boolAttribute)
                {
                    foundDefault = true;
                    propInfo.SetValue(_cachedSettings, boolAttribute.DefaultValue);
                    break;
                }
                else if (attribute is AppSettingDateTimeAttribute dateTimeAttribute)
                {
                    foundDefault = true;
                    propInfo.SetValue(_cachedSettings, dateTimeAttribute.DefaultValue);
                    break;
                }
            }

            if (!foundDefault)
            {
                throw new ArgumentException("no default value for '" + propInfo.Name + "'");
            }
        }
    }

    /// <summary>
    /// If reading the table throws, the error is logged and construction still succeeds. The cache
    /// then keeps the values set so far.
    /// </summary>
    private void InitializeCacheFromDB()
    {
        try
        {
            foreach (var appSetting in _applicationSettingsRepository.GetApplicationSettings())
            {
                // An unknown key in the database is logged and skipped, so the remaining rows
                // still load.
                if (!s_settingKeyToPropName.ContainsKey(appSetting.Key))
                {
                    _logger.Error("setting '" + appSetting.Key + "' in DB is unknown");
                    continue;
                }
                var propInfo = GetSettingProperty(appSetting.Key);

                if (propInfo.PropertyType == typeof(string))
                {
                    // String values are used exactly as stored, without parsing.
                    propInfo.SetValue(_cachedSettings, appSetting.Value);
                }
                else if (propInfo.PropertyType == typeof(bool))
                {
                    // bool.TryParse accepts "True" or "false" in any casing, which covers the text
                    // bool.ToString writes in Set. Any other text keeps the default.
                    if (!bool.TryParse(appSetting.Value, out bool boolV))
                    {
                        _logger.Error("setting '" + appSetting.Key + "' in DB not a bool");
                        continue;
                    }
                    propInfo.SetValue(_cachedSettings, boolV);
                }
                else if (propInfo.PropertyType == typeof(DateTimeOffset))
                {
                    // Parsing with the invariant culture reads back the round-trip "o" text that
                    // Set writes, whatever the machine's culture.
                    if (!DateTimeOffset.TryParse(appSetting.Value, CultureInfo.InvariantCulture, out DateTimeOffset dateTimeV))
                    {
                        _logger.Error("setting '" + appSetting.Key + "' in DB not a DateTimeOffset");
                        continue;
                    }
                    propInfo.SetValue(_cachedSettings, dateTimeV);
                }
            }
        }
        catch (Exception e)
        {
            _logger.Error("error getting settings from DB: " + e.Message);
        }
    }

    /// <summary>
    /// Returns the shared cache object itself, so later Set calls show through it. The lock covers
    /// only taking the reference.
    /// </summary>
    public GG.Models.ApplicationSettings.ApplicationSettings GetApplicationSettings()
    {
        lock (_cacheLock)
        {
            return _cachedSettings;
        }
    }

    private static PropertyInfo GetSettingProperty(string key)
    {
        if (!s_settingKeyToPropName.TryGetValue(key, out var propName))
        {
            throw new ArgumentException("unknown key '" + key + "'");
        }

        // This throws only if the key map names a property that the type does not have.
        return s_applicationSettingsType.GetProperty(propName, BindingFlags.Instance | BindingFlags.Public) ?? throw new ArgumentException("unknown property '" + propName + "'");
    }

    public void Set(string key, object value)
    {
        lock (_cacheLock)
        {
            var propInfo = GetSettingProperty(key);
            if (!s_settingsTypes.TryGetValue(key, out var expectedType))
            {
                throw new ArgumentException("unknown key '" + key + "'");
            }

            string valueSetting = String.Empty;
            // The value's runtime type must match the setting's type exactly, with no conversion.
            // For example, Set("k", "true") on a bool setting throws.
            if (value is string stringValue)
            {
                if (expectedType != typeof(string))
                {
                    throw new ArgumentException("setting '" + key + "' not a string");
                }
                valueSetting = stringValue;
            }
            else if (value is bool boolValue)
            {
                if (expectedType != typeof(bool))
                {
                    throw new ArgumentException("setting '" + key + "' not a bool");
                }
                valueSetting = boolValue.ToString();
            }
            else if (value is DateTimeOffset dateTimeValue)
            {
                if (expectedType != typeof(DateTimeOffset))
                {
                    throw new ArgumentException("setting '" + key + "' not a " + nameof(DateTimeOffset));
                }
                // The "o" format keeps the offset and fractional seconds, so the value parses back
                // to the same instant on load.
                valueSetting = dateTimeValue.ToString("o"); // 'o' is the ISO 8601 standard
            }
            else
            {
                throw new ArgumentException("unsupported setting type provided");
            }

            ApplicationSetting appSetting = new()
            {
                Key = key,
                Value = valueSetting
            };

            // The database write comes first. If it throws, the cache update, event and broadcast
            // are all skipped, so the cache never holds an unsaved value.
            _applicationSettingsRepository.UpdateApplicationSetting(appSetting);
            propInfo.SetValue(_cachedSettings, value);

            // Handlers run on the caller's thread while the lock is held. A handler that throws
            // stops the broadcast below, after the value is already saved and cached.
            SettingChanged?.Invoke(this, new SettingChangedEventArgs { Key = key, Value = value });
            // Goes to every connection group, not only the frontend.
            _eventManagerService.SendMessage(AppSettingChangedMessage.Build(key, value), ConnectionGroup.All);
        }
    }

    public string GetString(string key)
    {
        lock (_cacheLock)
        {
            try
            {
                PropertyInfo propInfo = GetSettingProperty(key);
                // The indexer cannot miss here, because both static maps are filled with the same
                // keys and GetSettingProperty has already accepted this key.
                if (s_settingsTypes[key] != typeof(string))
                {
                    throw new ArgumentException("setting '" + key + "' is not a string");
                }
                // An unknown key or a non-string setting is logged and returns an empty string, as
                // does a null cached value.
                return (propInfo.GetValue(_cachedSettings) as string) ?? String.Empty;
            }
            catch (ArgumentException e)
            {
                _logger.Error("error getting setting: " + e.Message);
                return String.Empty;
            }
        }
    }

    public bool GetBool(string key)
    {
        lock (_cacheLock)
        {
            try
            {
                PropertyInfo propInfo = GetSettingProperty(key);
                if (s_settingsTypes[key] != typeof(bool))
                {
                    throw new ArgumentException("setting '" + key + "' is not a bool");
                }
                // Falls back to false on a null value. The catch also returns false, so a failure
                // looks the same as a stored false.
                return propInfo.GetValue(_cachedSettings) as bool? ?? false;
            }
            catch (ArgumentException e)
            {
                _logger.Error("error getting setting: " + e.Message);
                return false;
            }
        }
    }

    public DateTimeOffset GetDateTimeOffset(string key)
    {
        lock (_cacheLock)
        {
            try
            {
                PropertyInfo propInfo = GetSettingProperty(key);
                if (s_settingsTypes[key] != typeof(DateTimeOffset))
                {
                    throw new ArgumentException("setting '" + key + "' is not a DateTimeOffset");
                }
                // DateTimeOffset.MinValue is the fallback for errors, so it cannot be told apart
                // from a stored MinValue.
                return propInfo.GetValue(_cachedSettings) as DateTimeOffset? ?? DateTimeOffset.MinValue;
            }
            catch (ArgumentException e)
            {
                _logger.Error("error getting setting: " + e.Message);
                return DateTimeOffset.MinValue;
            }
        }
    }
}
