namespace GG.Services.PowerEvents;

/// <summary>
/// Values of the Win32 power API that PowerEventsService passes and compares.
/// </summary>
public static class Win32PowerConstants
{
    /// <summary>
    /// The recipient given to PowerRegisterSuspendResumeNotification is a callback.
    /// </summary>
    public const uint DEVICE_NOTIFY_CALLBACK = 2;

    public const uint ERROR_SUCCESS = 0;
}
