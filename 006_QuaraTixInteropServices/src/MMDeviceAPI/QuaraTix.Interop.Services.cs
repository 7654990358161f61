/*
 * Converts wave-format structures between native memory and managed objects, picking the
 * extensible layout when the format tag is 0xFFFE. Activates a COM interface on a device using the
 * requested type's GUID. Extracts vendor and product IDs from a raw hardware ID and packs them
 * into one hex string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using QuaraTix.Interop.Services.WindowsAPI;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI.WindowsInterfaces;

namespace QuaraTix.Interop.Services.MMDeviceAPI {
  public class WaveFormat {
    public WaveFormatEx FormatEx { get; init; }
    public bool IsExtensible { get; init; }
    public WaveFormatExtensible? Extensible { get; init; }

    public static WaveFormat FromPointer(IntPtr ptr) {
      var waveFormatEx = Marshal.PtrToStructure<WaveFormatEx>(ptr);
      // The base header is read first, and the larger structure is re-read from the same pointer
      // only when the tag demands it.
      if (waveFormatEx.WFormatTag != 0xFFFE) {
        return new WaveFormat {
          FormatEx = waveFormatEx,
          IsExtensible = false,
          Extensible = null
        };
      }
      var waveFormatExtensible = Marshal.PtrToStructure<WaveFormatExtensible>(ptr);
      return new WaveFormat {
        FormatEx = waveFormatExtensible.Format,
        IsExtensible = true,
        Extensible = waveFormatExtensible
      };
    }

    public static IntPtr ToPointer(WaveFormat format) {
      var marshalSize = Marshal.SizeOf(format.IsExtensible ? (object)format.Extensible : (object)format.FormatEx);
      // The caller owns this unmanaged block and must free it.
      var ptr = Marshal.AllocHGlobal(marshalSize);
      Marshal.StructureToPtr(format.IsExtensible ? (object)format.Extensible : (object)format.FormatEx, ptr, false);
      return ptr;
    }
  }
}

namespace QuaraTix.Interop.Services.MMDeviceAPI.WindowsInterfaces {
  internal static class MMdeviceComExtensions {
    public static T Activate<T>(this IMMDeviceCom device) {
      var id = typeof(T).GUID;
      // The GUID of T serves as the interface ID, and the returned object is cast to T.
      device.Activate(ref id, (uint)CLSCTX.CLSCTX_INPROC_SERVER, nint.Zero, out var obj);
      return (T)obj!;
    }
  }
}

namespace QuaraTix.Interop.Services.HwId {
  public static class HwIdParser {
    public static string Parse(string rawHwId) {
      var vidPid = GetVidPidFromRawHwId(rawHwId);
      return vidPid != 0 ? vidPid.ToString("X") : string.Empty;
    }

    private static int GetVidPidFromRawHwId(string rawId) {
      // Each alternative captures a pair of four-character groups, so only one pair is non-empty
      // after a match.
      var regex = new Regex(@"(?:vid_(\w{4})&pid_(\w{4})|_vid&\w{4}(\w{4})_pid&(\w{4})|ven_(\w{4})&dev_(\w{4}))", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(50));
      var match = regex.Match(rawId);

      if (!match.Success) {
        return 0;
      }

      for (var i = 1; i < match.Groups.Count; i++) {
        if (match.Groups[i].Value == string.Empty) continue;

        var vid = Convert.ToInt32(match.Groups[i].Captures[0].Value, 16);
        // Group i+1 is the second member of the pair that starts at the first non-empty group i.
        var pid = Convert.ToInt32(match.Groups[i + 1].Captures[0].Value, 16);
        // For example, vid_046D&pid_C52B packs to 0x046DC52B, which Parse prints as "46DC52B".
        return ((vid & 0xffff) << 16) | (pid & 0xffff);
      }

      return 0;
    }
  }
}

namespace QuaraTix.Interop.Services.Constants {
  public static class FolderIds {
    public static readonly Guid AppsFolder = new Guid("{1E87508D-89C2-42F0-8A7E-645A0F50CA58}");
  }
}
