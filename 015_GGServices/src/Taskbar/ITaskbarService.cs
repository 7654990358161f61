/*
 * Declares the taskbar icon contract: context menus set and cleared by key, notifications that
 * carry an integer click mode, a click callback that receives an int, a status code with tooltip
 * text, open and quit callbacks, and a Clear call.
 */
using GG.Interop.Services.Taskbar;
using GG.Logging;
using GG.Models.Taskbar;
using GG.Services.ApplicationConfiguration;
using GG.Services.Locales;
using GG.Services.OSInfo;
using GG.Services.Shutdown;
using Mapster;
using System;
using System.Collections.Concurrent;
using System.Timers;

namespace GG.Services.Taskbar;

public interface ITaskbarService : IDisposable
{
    /// <summary>
    /// These constants are the status values defined here for the taskbarStatus argument of
    /// SetTaskBarStatus.
    /// </summary>
    public const int STATUS_OK = 0;
    public const int STATUS_RECORDING = 1;

    bool SetContextMenu(string key, MenuItem menu);

    bool ClearContextMenu(string key);

    bool DisplayNotification(string tooltipTitle, string tooltipText, int onClickMode);

    bool SetTaskBarStatus(int taskbarStatus, string tooltipText);

    void SetOpenFn(Action openCb);

    void SetQuitFn(Action quitCb);

    void SetNotificationClickCb(Action<int> notificationClickCb);

    void Clear();
}
