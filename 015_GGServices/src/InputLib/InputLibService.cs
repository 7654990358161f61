/*
 * Wraps the native input library interop: it initializes the library once, sends command payloads,
 * and registers or clears native callbacks. Any nonzero native result from SendCommand, HID
 * recording or SetEventState becomes an InputLibException carrying that code. Native callbacks for
 * universal triggers, keyboard shortcuts and PrismSync are marshalled from the context pointer and
 * forwarded to IInputLibEventListenerService. Initialize and SetEventState share _lock, which also
 * keeps the two PrismSync flags in step with the registered callbacks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using GG.Interop.Services.InputLib;
using GG.Models.Exceptions;
using GG.Models.InputLib;
using GG.Services.InputLib.EventListener;
using SteelSeries.GG.Logging;

namespace GG.Services.InputLib
{
    public class InputLibService : IInputLibService
    {
        private readonly IInputLibInteropService _inputLibInteropService;
        private readonly IInputLibEventListenerService _inputLibEventListenerService;
        private readonly ILogger _logger;
        private readonly object _lock = new();
        /// <summary>
        /// Set after the first complete Initialize, so later calls skip re-registering the
        /// callbacks.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Either flag being true keeps the shared PrismSync callbacks registered; both must be
        /// false to clear them.
        /// </summary>
        private bool _isPrismSyncV1EventsEnabled;
        private bool _isPrismSyncV2EventsEnabled;

        public InputLibService(
            IInputLibInteropService inputLibInteropService, 
            IInputLibEventListenerService inputLibEventListenerService, 
            ILogger logger)
        {
            _inputLibInteropService = inputLibInteropService ?? throw new ArgumentNullException(nameof(inputLibInteropService));
            _inputLibEventListenerService = inputLibEventListenerService ?? throw new ArgumentNullException(nameof(inputLibEventListenerService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Runs under _lock, so concurrent callers initialize once; if the native Initialize
        /// throws, the flag stays false and a later call tries again.
        /// </summary>
        public void Initialize()
        {
            lock (_lock)
            {
                if (_isInitialized)
                {
                    return;
                }

                _inputLibInteropService.Initialize();
                _inputLibInteropService.SetCallback(InputLibCallbackType.ILCT_UNIVTRIGGER, UniversalTriggerCallback);
                _inputLibInteropService.SetCallback(InputLibCallbackType.ILCT_UNIVTRIGGER_SHORTCUT, UniversalTriggerShortcutCallback);
                _isInitialized = true;
            }
        }

        /// <summary>
        /// data.Length is passed as the byte count, so data must not be null. Any nonzero return is
        /// raised as InputLibException.
        /// </summary>
        public void SendCommand(uint command, byte[] data)
        {
            var result = _inputLibInteropService.SendCommand(command, data, (uint)data.Length);
            if (result != 0)
            {
                throw new InputLibException("Error calling InputLib SendCommand", result);
            }
        }

        /// <summary>
        /// Replaces whatever HID input callback is registered; StopRecordingHIDEvents undoes this
        /// by registering null.
        /// </summary>
        public void StartRecordingHIDEvents(InputLibCallback callback)
        {
            var result = _inputLibInteropService.SetCallback(InputLibCallbackType.ILCT_HIDINPUT, callback);
            if (result != 0)
            {
                throw new InputLibException("Error starting HID Event callback in InputLib", result);
            }
        }

        public void StopRecordingHIDEvents()
        {
            var result = _inputLibInteropService.SetCallback(InputLibCallbackType.ILCT_HIDINPUT, null);
            if (result != 0)
            {
                throw new InputLibException("Error stopping HID Event callback in InputLIb", result);
            }
        }

        /// <summary>
        /// Only "prismSyncV1" and "prismSyncV2" change a flag; any other name leaves both unchanged
        /// but still reapplies the current registration. With V1 on, disabling V2 keeps both
        /// callbacks registered; only a later disable of V1 clears them.
        /// </summary>
        public void SetEventState(string eventType, bool enabled)
        {
            lock(_lock)
            {
                switch (eventType)
                {
                    case "prismSyncV1":
                        _isPrismSyncV1EventsEnabled = enabled;
                        break;
                    case "prismSyncV2":
                        _isPrismSyncV2EventsEnabled = enabled;
                        break;
                }

                // Results of both calls are OR-ed, so a failure in either one throws, but the
                // combined code may match neither call's own code, for example 1 and 2 give 3.
                uint result = 0;

                if (_isPrismSyncV1EventsEnabled || _isPrismSyncV2EventsEnabled)
                {
                    result |= _inputLibInteropService.SetCallback(InputLibCallbackType.ILCT_PRISMSYNC_TRIGGER, PrismSyncTriggerCallback);
                    result |= _inputLibInteropService.SetCallback(InputLibCallbackType.ILCT_PRISMSYNC_RESETIDLETIMER, PrismSyncResetIdleTimerCallback);
                }
                else
                {
                    result |= _inputLibInteropService.SetCallback(InputLibCallbackType.ILCT_PRISMSYNC_TRIGGER, null);
                    result |= _inputLibInteropService.SetCallback(InputLibCallbackType.ILCT_PRISMSYNC_RESETIDLETIMER, null);
                }
                
                if (result != 0)
                {
                    throw new InputLibException($"Error setting PrismSync event state for {eventType}: {enabled}", result);
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void PrismSyncTriggerCallback(IntPtr context)
        {
            var value = Marshal.PtrToStructure<PrismSyncTrigger>(context);
            _inputLibEventListenerService.OnPrismSyncTrigger(value.Kind, value.Code);
        }
        
        [ExcludeFromCodeCoverage]
        private void PrismSyncResetIdleTimerCallback(IntPtr context)
        {
            _inputLibEventListenerService.OnPrismSyncResetIdleTimer();
        }

        /// <summary>
        /// Only UT_KIND_SSECMD is forwarded, with target as the command id; other kinds are logged
        /// as errors and dropped.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void UniversalTriggerCallback(IntPtr context)
        {
            var value = Marshal.PtrToStructure<UnivTrigger>(context);
            byte kind = value.kind;
            switch (kind)
            {
                case (byte)UniversalTriggerKind.UT_KIND_SSECMD:
                    _inputLibEventListenerService.OnSSECommandBinding((int)value.target);
                    break;
                default:
                    _logger.Error($"Unrecognized Universal Trigger kind {kind} in Universal Trigger Callback");
                    break;
            }
        }

        /// <summary>
        /// Mirrors UniversalTriggerCallback for the shortcut callback type: only UT_KIND_SHORTCUT
        /// is forwarded, its target used as the shortcut id.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void UniversalTriggerShortcutCallback(IntPtr context)
        {
            var value = Marshal.PtrToStructure<UnivTrigger>(context);
            byte kind = value.kind;
            switch (kind)
            {
                case (byte)UniversalTriggerKind.UT_KIND_SHORTCUT:
                    _inputLibEventListenerService.OnKeyboardShortcut((int)value.target);
                    break;
                default:
                    _logger.Error($"Unrecognized Universal Trigger kind {kind} in Keyboard Shortcut Callback");
                    break;
            }
        }
    }
}
