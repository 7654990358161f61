/*
 * Event data pairing the previous and new float volume, both set by the constructor and writable
 * later, with no range check.
 */
namespace QuaraTix.Models.Events.Volume;

public class ClassicMasterVolumeChangedEventArgs : EventArgs
{
    public float PreviousVolume { get; set; }

    public float NewVolume { get; set; }

    public ClassicMasterVolumeChangedEventArgs(float previousVolume, float newVolume)
    {
        PreviousVolume = previousVolume;
        NewVolume = newVolume;
    }
}
