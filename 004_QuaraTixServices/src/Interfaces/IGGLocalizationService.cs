/*
 * Declares a localization source with Register and Unregister calls, the current locale string,
 * two localization sets and a locale change event.
 */
using QuaraTix.Models.Events.GgLocalization;
using QuaraTix.Models.Localization.QuaraTix;
using System;

namespace QuaraTix.Services.Interfaces;

public interface IGGLocalizationService
{
    void Register();

    void Unregister();

    string CurrentGGLocale { get; }

    CommonLocalizations Common { get; }

    QuaratixLocalizations Quaratix { get; }

    event EventHandler<GgLocaleEventArgs> GgLocaleChanged;
}
