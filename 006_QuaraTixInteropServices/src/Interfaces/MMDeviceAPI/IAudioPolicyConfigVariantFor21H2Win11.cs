/*
 * Maps a COM interface by vtable position. InterfaceIsIUnknown makes the runtime supply only
 * IUnknown's three slots, so every later slot is declared in exact order, and the Unused__ methods
 * hold those positions. Void methods without PreserveSig turn a failing HRESULT into an exception.
 * Members match the downlevel variant slot for slot, and only the Guid differs.
 */
using QuaraTix.Interop.Services.WindowsAPI.CustomMarshaller;
using QuaraTix.Models.AudioSettings;
using System.Runtime.InteropServices;

namespace QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;

[ComImport,
    Guid("ab3d4648-e242-459f-b02f-541c70306324"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IAudioPolicyConfigVariantFor21H2Win11
{
    /// <summary>
    /// These fill IInspectable's three slots, which InterfaceIsIUnknown does not add.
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
    /// IUnknown's three implicit slots plus the twenty-two declared above place this method at
    /// zero-based vtable slot 25. Removing or reordering any earlier method would call the wrong
    /// entry.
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
