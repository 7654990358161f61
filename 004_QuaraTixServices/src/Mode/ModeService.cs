/*
 * Holds the current mode, loaded from the "MODE" setting at construction. Setting a different mode
 * stores it and then raises ModeChanged with the new id.
 */
using System;
using QuaraTix.Models.Events.Mode;
using QuaraTix.Models.KeysValues;
using QuaraTix.Models.Modes;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.Mode
{
    public class ModeService : IModeService
    {
        private const string ModeStorageKey = "MODE";
        private readonly IKeyValueService _keyValueService;
        private ModeId _modeId;
        
        public ModeService(IKeyValueService keyValueService)
        {
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
            // If the setting is missing, reading its Value throws. An unrecognised name makes
            // Enum.Parse throw. Either way, construction fails.
            _modeId = (ModeId) Enum.Parse(typeof(ModeId), _keyValueService.GetSetting(ModeStorageKey).Value);
        }

        public ModeId ModeId {
            get => _modeId;
            set {
                // Assigning the current mode again neither writes to storage nor raises the event.
                if (value == _modeId) return;
                _modeId = value;
                // The value is persisted before subscribers are notified, so handlers that read
                // storage see the new mode.
                _keyValueService.Update(ModeStorageKey, _modeId.ToString());
                ModeChanged?.Invoke(this, new ModeChangedEventArgs(_modeId));
            }
        }

        public event EventHandler<ModeChangedEventArgs> ModeChanged;
    }
}
