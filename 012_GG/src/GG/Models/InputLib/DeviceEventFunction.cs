/*
 * Device input event kinds with fixed numbers from zero to four.
 */
namespace GG.Models.InputLib;

public enum DeviceEventFunction
{
    MOUSE_BUTTON = 0,
    MOUSE_WHEEL = 1,
    KEY = 2,
    GAMEPAD = 3,
    DELAY = 4,
}
