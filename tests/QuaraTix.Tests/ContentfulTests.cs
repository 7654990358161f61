using QuaraTix.Services.Contentful;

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
    }
}
