/*
 * Each test gets a fresh engine whose configured sample folder is filled in the constructor,
 * before the samples service is resolved: two silent sample files and an empty chatCapture folder
 * for the recording. The tests then play, pause, stop and record through the service, and check
 * the files written, the samples it lists and the events the engine sent. Dispose releases the
 * engine after every test.
 */
using QuaraTix.Interop.Services.Interfaces;
using QuaraTix.Models.AudioSamples;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Services.AudioSamples;
using QuaraTix.Services.ApplicationConfiguration;

namespace QuaraTix.Tests;

/// <summary>
/// AudioSamples: sample playback and microphone recording through VLC, with the stand-ins for its
/// Windows-only modules (the DirectShow capture source and the Windows audio output).
/// </summary>
public class AudioSamplesTests : IDisposable
{
    private readonly EngineServices _engine = new();
    private readonly IAudioSamplesService _samples;
    private readonly string _folder;

    public AudioSamplesTests()
    {
        // As installed: the samples, and the folder that the recording goes to.
        _folder = _engine.Get<IApplicationConfigurationService>().AudioSamplePath;
        Directory.CreateDirectory(Path.Combine(_folder, "chatCapture"));
        // The files carry the .ogg name but hold RIFF wave data, and they appear in the tests
        // below as the ids "gaming" and "movie".
        File.WriteAllBytes(Path.Combine(_folder, "Gaming.ogg"), SilentWave());
        File.WriteAllBytes(Path.Combine(_folder, "Movie.ogg"), SilentWave());
        _samples = _engine.Get<IAudioSamplesService>();
    }

    [Fact]
    public void A_recording_of_the_microphone_is_written_as_Vorbis_and_listed_as_the_microphone_sample()
    {
        // chatCapture starts empty, so no microphone sample is listed before the first recording.
        Assert.Empty(_samples.GetSamples(DeviceRole.ChatCapture));

        Assert.True(_samples.StartRecord());
        Thread.Sleep(1000);
        _samples.StopRecord();

        Assert.False(_samples.IsRecording);
        // "OggS" is the capture pattern that opens every Ogg page, so these four bytes show that
        // the recording went into an Ogg container.
        Assert.Equal("OggS"u8.ToArray(), File.ReadAllBytes(Path.Combine(_folder, "chatCapture", "record.ogg"))[..4]);
        Assert.Equal([new AudioSample(DeviceRole.ChatCapture, "record", false)], _samples.GetSamples(DeviceRole.ChatCapture));
        Assert.Single(_engine.SentData("SONAR_EVENT_PLAYER_STOPPED"));
        Assert.Single(_engine.SentData("SONAR_EVENT_RECORDING_STOPPED"));
        // Once the virtual microphone device is disabled, StartRecord returns false instead of
        // throwing.
        _engine.Get<IAudioDevicesInteropService>().SetDeviceState("{0.0.1.00000000}.{vad-mic}", false);
        Assert.False(_samples.StartRecord());
    }

    [Fact]
    public void PlayPause_plays_pauses_and_switches_the_sample_of_a_role()
    {
        Assert.Equal(["gaming"], Playing(_samples.PlayPause(DeviceRole.Game, "gaming")));
        // A second PlayPause on the same sample pauses it, and another role's samples are left
        // untouched.
        Assert.Empty(Playing(_samples.PlayPause(DeviceRole.Game, "gaming")));
        Assert.Empty(Playing(_samples.GetSamples(DeviceRole.Media)));
        // Asking for another sample of the same role switches to it rather than playing both.
        Assert.Equal(["movie"], Playing(_samples.PlayPause(DeviceRole.Game, "movie")));

        Assert.Equal([new AudioSample(DeviceRole.Game, "movie", false)], _samples.Stop(DeviceRole.Game));
        Assert.Empty(Playing(_samples.GetSamples(DeviceRole.Game)));
    }

    [Fact]
    public void Playing_needs_a_known_sample_and_an_active_virtual_device_for_the_role()
    {
        // An empty id throws ArgumentNullException, an id with no file throws
        // KeyNotFoundException, and a role whose virtual device is disabled throws
        // ArgumentException.
        Assert.Throws<ArgumentNullException>(() => _samples.PlayPause(DeviceRole.Game, ""));
        Assert.Throws<KeyNotFoundException>(() => _samples.PlayPause(DeviceRole.Game, "chat"));
        _engine.Get<IAudioDevicesInteropService>().SetDeviceState("{0.0.0.00000000}.{vad-media}", false);
        Assert.Throws<ArgumentException>(() => _samples.PlayPause(DeviceRole.Media, "gaming"));
    }

    public void Dispose() => _engine.Dispose();

    private static IEnumerable<string> Playing(IEnumerable<AudioSample> samples) => samples.Where(s => s.IsPlaying).Select(s => s.Id);

    /// <summary>
    /// A fifth of a second of 16-bit mono silence at 8 kHz, as a RIFF wave.
    /// </summary>
    private static byte[] SilentWave()
    {
        // 3200 bytes are 0.2 s × 8000 samples per second × 2 bytes per sample.
        const int dataLength = 3200;
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write("RIFF"u8);
        // The RIFF size counts everything after this field: 4 bytes of "WAVE", 24 of fmt chunk and
        // 8 of data header make 36, so 36 + 3200 = 3236.
        writer.Write(36 + dataLength);
        writer.Write("WAVEfmt "u8);
        // The fmt chunk is 16 bytes long; format 1 is PCM, followed by a channel count of 1.
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(8000);
        // The byte rate is 8000 × 2 = 16000, the block align is 2 bytes and each sample is 16
        // bits.
        writer.Write(16000);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(dataLength);
        // All-zero 16-bit PCM samples are silence.
        writer.Write(new byte[dataLength]);
        return stream.ToArray();
    }
}
