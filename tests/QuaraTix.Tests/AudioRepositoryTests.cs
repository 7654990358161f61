/*
 * Writes a HighShelving filter type for the Game device's third render band and a Speakers form
 * factor through AudioRepository over AudioSettingsStandIn. It then reads each value back and
 * checks that neighbouring keys are untouched.
 */
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Models.AudioSettings;
using WindowsAudio.StandIns;
using static QuaraTix.Models.AudioSettings.Filter;

namespace QuaraTix.Tests;

public class AudioRepositoryTests
{
    [Fact]
    public void A_setting_written_through_the_repository_reads_back_for_its_device_and_band_only()
    {
        IAudioRepository repository = new AudioRepository.Services.AudioRepository(new AudioSettingsStandIn());

        repository.SetFilterType("Game", ParametricEQFilter.Filter3, ParametricEQEffect.Render, FilterType.HighShelving);
        repository.SetFormFactor("Game", FormFactor.Speakers);

        Assert.Equal(FilterType.HighShelving, repository.GetFilterType("Game", ParametricEQFilter.Filter3, ParametricEQEffect.Render));
        Assert.Equal(FormFactor.Speakers, repository.GetFormFactor("Game"));
        // The same device and band read for Capture, and the same effect read for Filter4, must
        // not show the written value.
        Assert.NotEqual(FilterType.HighShelving, repository.GetFilterType("Game", ParametricEQFilter.Filter3, ParametricEQEffect.Capture));
        Assert.NotEqual(FilterType.HighShelving, repository.GetFilterType("Game", ParametricEQFilter.Filter4, ParametricEQEffect.Render));
        // ChatRender was never written, so its form factor is expected to be Headphones.
        Assert.Equal(FormFactor.Headphones, repository.GetFormFactor("ChatRender"));
    }
}
