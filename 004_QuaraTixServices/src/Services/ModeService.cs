/*
 * Holds the current mode: it is loaded from the key-value setting MODE on construction and written
 * back there whenever it changes. Setting a different mode stores it, sends a mode-changed event
 * with the sub-application name through the web socket service, and then raises ModeChanged.
 */
using System;
using QuaraTix.Models.Modes;
using QuaraTix.Services.Interfaces;
using SonarSubApplication = QuaraTix.Models.Constants.SubApplication;

namespace QuaraTix.Services.Services
{
    public class ModeService : IModeService
    {
        private const string ModeStorageKey = "MODE";
        private const string SonarEventModeChanged = "EVENT_SUB_APP_MODE_CHANGED";

        private readonly IKeyValueService _keyValueService;
        private readonly IGGWebSocketService _ggWebSocketService;

        private ModeId _modeId;

        public ModeService(IKeyValueService keyValueService, IGGWebSocketService ggWebSocketService)
        {
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
            _ggWebSocketService = ggWebSocketService ?? throw new ArgumentNullException(nameof(ggWebSocketService));

            // The stored string must parse as a ModeId name or number, or Enum.Parse throws.
            _modeId = (ModeId)Enum.Parse(typeof(ModeId), _keyValueService.GetSetting(ModeStorageKey).Value);
        }

        public ModeId ModeId
        {
            get => _modeId;
            set
            {
                // Assigning the current value does nothing, so nothing is stored, sent or raised.
                if (value != _modeId)
                {
                    _modeId = value;
                    // Update needs the MODE row to exist already; the stored value is the enum
                    // name from ToString.
                    _keyValueService.Update(ModeStorageKey, _modeId.ToString());

                    var subAppMode = new SonarModeChanged()
                    {
                        SubAppName = SonarSubApplication.AppName,
                        SubAppMode = _modeId.ToString()
                    };

                    _ggWebSocketService.SendEvent(SonarEventModeChanged, subAppMode);
                    ModeChanged?.Invoke(this, new ModeChangedEventArgs(_modeId));
                }
            }
        }

        public event EventHandler<ModeChangedEventArgs> ModeChanged;
    }
}
