/*
 * Keeps the hardware-triggered overlay flag in memory and in the key/value store. The constructor
 * loads it once, and the setter persists only actual changes.
 */
using System;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.Overlays.SettingRepository
{
    public class OverlaysSettingRepository : IOverlaysSettingRepository
    {
        private const string IsHardwareTriggeredOverlayEnabledKey = "IS_HARDWARE_TRIGGERED_OVERLAY_ENABLED";
        private readonly IKeyValueService _keyValueService;
        private bool _isHardwareTriggeredOverlayEnabled;

        public OverlaysSettingRepository(IKeyValueService keyValueService)
        {
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
            // A missing setting gives null and therefore false. "true" in any casing gives true,
            // and any other value gives false.
            _isHardwareTriggeredOverlayEnabled = _keyValueService.GetSetting(IsHardwareTriggeredOverlayEnabledKey)?.Value.ToUpperInvariant() == "TRUE";
        }

        public bool IsHardwareTriggeredOverlayEnabled
        {
            get => _isHardwareTriggeredOverlayEnabled;
            set
            {
                // Writes happen only on a real change. The Update call then needs the setting row
                // to exist already, or the key/value service throws a DataException.
                if (value != _isHardwareTriggeredOverlayEnabled)
                {
                    _isHardwareTriggeredOverlayEnabled = value;
                    _keyValueService.Update(IsHardwareTriggeredOverlayEnabledKey, value.ToString());
                }
            }
        }
    }
}
