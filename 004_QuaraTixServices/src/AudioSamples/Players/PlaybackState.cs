/*
 * Three playback states reported by IPlayer; Stopped is the enum's default value.
 */
namespace QuaraTix.Services.AudioSamples.Players;

public enum PlaybackState
{
    Stopped,
    Playing,
    Paused
}
