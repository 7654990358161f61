/*
 * Application settings as typed properties, each tagged with a setting key and a typed value given
 * beside that key in its attribute.
 */
using GG.Models.Attributes;

namespace GG.Models.ApplicationSettings;

/// <summary>
/// As a record, two settings objects compare equal only when every property matches.
/// </summary>
public record ApplicationSettings
{
    [AppSettingBool("personalizationEnabled", true)]
    public bool PersonalizationEnabled { get; set; }

    /// <summary>
    /// The initializer only keeps the property from starting as null; the attribute carries the
    /// separate text "system_default".
    /// </summary>
    [AppSettingString("locale", "system_default")]
    public string Locale { get; set; } = string.Empty;

    [AppSettingBool("betaUpdatesEnabled", false)]
    public bool BetaUpdatesEnabled { get; set; }

    [AppSettingBool("shouldAutoStart", true)]
    public bool ShouldAutoStart { get; set; }

    [AppSettingBool("overlayEnabled", true)]
    public bool OverlayEnabled { get; set; }

    [AppSettingBool("loadoutsEligible", false)]
    public bool LoadoutsEligible { get; set; }

    [AppSettingBool("autoDeployLoadouts", true)]
    public bool AutoDeployLoadouts { get; set; }

    [AppSettingBool("autoApplyQuicksetPresets", false)]
    public bool AutoApplyQuicksetPresets { get; set; }

    [AppSettingBool("autoApplyQuicksetMousePresets", false)]
    public bool AutoApplyQuicksetMousePresets { get; set; }

    [AppSettingBool("autoApplyQuicksetSonarPresets", true)]
    public bool AutoApplyQuicksetSonarPresets { get; set; }

    [AppSettingBool("quicksetProfilesEnabled", false)]
    public bool QuicksetProfilesEnabled { get; set; }

    /// <summary>
    /// Like Locale, this property starts as an empty string, while its attribute carries the text
    /// "blinkAddGame".
    /// </summary>
    [AppSettingString("quicksetBlinkingButton", "blinkAddGame")]
    public string QuicksetBlinkingButton { get; set; } = string.Empty;

    [AppSettingBool("autoFlattenEQEnabled", true)]
    public bool AutoFlattenEQEnabled { get; set; }

    /// <summary>
    /// The attribute value is an ISO 8601 UTC timestamp in year 9999, later than any real viewing
    /// date.
    /// </summary>
    [AppSettingDateTime("advancedAudioFirstViewDate", "9999-01-01T00:00:00.0000000Z")]
    public DateTimeOffset AdvancedAudioFirstViewDate { get; set; }

    [AppSettingBool("enableAutomaticGameScanning", true)]
    public bool EnableAutomaticGameScanning { get; set; }

    [AppSettingBool("sonarPinned", false)]
    public bool SonarPinned { get; set; }

    [AppSettingBool("momentsPinned", false)]
    public bool MomentsPinned { get; set; }

    [AppSettingBool("threeDATPinned", false)]
    public bool ThreeDATPinned { get; set; }

    [AppSettingBool("giveawaysPinned", false)]
    public bool GiveawaysPinned { get; set; }

    [AppSettingBool("audioLiteEnabled", true)]
    public bool AudioLiteEnabled { get; set; }
}
