/*
 * Provides the current GG locale and two localized string sets. GgLocaleChanged reports locale
 * switches, and Register and Unregister are paired calls.
 */
using System;
using QuaraTix.Models.Events.GgLocalization;
using QuaraTix.Models.Localization.QuaraTix;

namespace QuaraTix.Services.GGLocalization;

public interface IGGLocalizationService
{
    void Register();
    void Unregister();
    string CurrentGGLocale { get; }
    CommonLocalizations Common { get; }
    QuaratixLocalizations Quaratix { get; }
    event EventHandler<GgLocaleEventArgs> GgLocaleChanged;
}
