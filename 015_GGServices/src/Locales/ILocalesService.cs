/*
 * Declares locale lookups: the current locale and the system default as strings, all localized
 * text as one JsonDocument, a single text by key, and the list of available Locale values.
 * JsonDocument implements IDisposable, so whoever ends up holding it has to dispose it.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Text.Json;
using GG.Logging;
using GG.Models.Locales;
using GG.Services.ApplicationConfiguration;
using GG.Services.ApplicationSettings;
using GG.Services.CoreProps;
using GG.Services.Locales;
using GG.Services.OSInfo;
using GG.Services.OverlayNotification;

namespace GG.Services.Locales
{
    public interface ILocalesService
    {
        string GetLocale();
        string GetSystemDefaultLocale();
        JsonDocument GetAllLocalizedText();
        string GetLocalizedText(string key);
        IEnumerable<Locale> GetAllLocales();
    }
}
