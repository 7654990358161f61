/*
 * Binds a COM interface purely by method order. InterfaceIsIUnknown supplies only IUnknown's three
 * slots, so everything after them must be listed, and the Unused__ methods keep the real methods
 * at their offsets. Because the methods return void without PreserveSig, failing HRESULTs surface
 * as exceptions. The layout is identical to the 21H2 variant apart from the Guid.
 */
using QuaraTix.Models.AudioSettings;
using QuaraTix.Interop.Services.WindowsAPI.CustomMarshaller;
using System.Runtime.InteropServices;

namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;

[ComImport,
    Guid("2a59116d-6c4f-45e0-a74f-707e3fef9258"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IAudioPolicyConfigVariantForDownlevel
{
    /// <summary>
    /// These occupy IInspectable's three slots, which InterfaceIsIUnknown leaves out.
    /// </summary>
    int Unused__GetIids();
    int Unused__GetRuntimeClassName();
    int Unused__GetTrustLevel();

    int Unused__add_CtxVolumeChange();
    int Unused__remove_CtxVolumeChanged();
    int Unused__add_RingerVibrateStateChanged();
    int Unused__remove_RingerVibrateStateChange();
    int Unused__SetVolumeGroupGainForId();
    int Unused__GetVolumeGroupGainForId();
    int Unused__GetActiveVolumeGroupForEndpointId();
    int Unused__GetVolumeGroupsForEndpoint();
    int Unused__GetCurrentVolumeContext();
    int Unused__SetVolumeGroupMuteForId();
    int Unused__GetVolumeGroupMuteForId();
    int Unused__SetRingerVibrateState();
    int Unused__GetRingerVibrateState();
    int Unused__SetPreferredChatApplication();
    int Unused__ResetPreferredChatApplication();
    int Unused__GetPreferredChatApplication();
    int Unused__GetCurrentChatApplications();
    int Unused__add_ChatContextChanged();
    int Unused__remove_ChatContextChanged();

    /// <summary>
    /// Counting IUnknown's three implicit slots, the three above and the nineteen placeholders,
    /// this method lands at zero-based slot 25. Any slot added, dropped or moved earlier shifts
    /// that position.
    /// </summary>
    void SetPersistedDefaultAudioEndpoint(
        uint processId,
        DeviceDataFlow flow,                // eRender or eCapture
        DeviceDefaultRoles role,     // eConsole, eMultimedia, or eCommunications
        IntPtr deviceId
    );

    void GetPersistedDefaultAudioEndpoint(uint processId,
        DeviceDataFlow flow,
        DeviceDefaultRoles role,
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(HStringMarshaler))] out string deviceId);

    void ClearAllPersistedApplicationDefaultEndpoints();
}
