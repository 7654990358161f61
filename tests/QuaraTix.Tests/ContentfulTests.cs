using Microsoft.Extensions.DependencyInjection;
using QuaraTix.Models.Events.GgLocalization;
using QuaraTix.Models.Localization.QuaraTix;
using QuaraTix.Services.Contentful;
using QuaraTix.Services.GGLocalization;

namespace QuaraTix.Tests;

/// <summary>
/// Contentful: the in-app toast, from the content file of the Contentful stand-in, in GG's locale.
/// </summary>
public class ContentfulTests(GGStandIns gg) : IClassFixture<GGStandIns>
{
    [Fact]
    public async Task The_in_app_toast_is_the_live_entry_in_GGs_locale()
    {
        using var engine = new EngineServices(gg);

        var toast = await engine.Get<IContentfulService>().GetInAppToastContent();

        Assert.Equal(("toast-1", "Audio settings are ready", "Ready", "Open", "https://example.com/"), (toast!.Id, toast.Title, toast.ShortTitle, toast.ButtonText, toast.ButtonLink));
        Assert.Null(toast.MediaSrc);
        // A GG locale that the map lacks gets the default locale's toast.
        using var french = new EngineServices(gg, services => services.AddSingleton<IGGLocalizationService>(new GGLocale("fr_FR")));
        Assert.Equal("toast-1", (await french.Get<IContentfulService>().GetInAppToastContent())?.Id);
    }

    private sealed class GGLocale(string iso) : IGGLocalizationService
    {
        public string CurrentGGLocale => iso;
        public CommonLocalizations Common => null!;
        public QuaratixLocalizations Quaratix => null!;
        public event EventHandler<GgLocaleEventArgs>? GgLocaleChanged { add { } remove { } }
        public void Register() { }
        public void Unregister() { }
    }
}
