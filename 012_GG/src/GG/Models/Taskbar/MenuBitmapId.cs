/*
 * Tray menu bitmaps: none, or a battery icon from full to empty.
 */
namespace GG.Models.Taskbar;

public enum MenuBitmapId
{
    MenuBitmapNone,
    MenuBitmapBattery100,
    MenuBitmapBattery80,
    MenuBitmapBattery50,
    MenuBitmapBattery20,
    MenuBitmapBattery0,
}
