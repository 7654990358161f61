/*
 * Keeps the render link-all flag in memory and in the key/value store. The constructor loads it
 * once, and the setter writes through only when the value actually changes.
 */
using System;
using QuaraTix.Services.KeyValues;

namespace QuaraTix.Services.LinkAll.SettingRepository
{
    public class LinkAllSettingRepository : ILinkAllSettingRepository
    {
        private const string IsRenderLinkAllEnabledKey = "IS_RENDER_LINK_ALL_ENABLED";
        private readonly IKeyValueService _keyValueService;
    
        private bool _isRenderLinkAllEnabled;
    
        public bool IsRenderLinkAllEnabled
        {
            get => _isRenderLinkAllEnabled;
            set
            {
                // Unchanged values cause no database write.
                if (value == _isRenderLinkAllEnabled) return;
            
                _isRenderLinkAllEnabled = value;
                // Update requires the key to exist already. If it is missing, the key/value
                // service throws a DataException.
                _keyValueService.Update(IsRenderLinkAllEnabledKey, value.ToString());
            }
        }
        
        public LinkAllSettingRepository(IKeyValueService keyValueService)
        {
            _keyValueService = keyValueService ?? throw new ArgumentNullException(nameof(keyValueService));
            // A missing setting yields null and therefore false. Any casing of "true" is accepted,
            // and every other value counts as false.
            _isRenderLinkAllEnabled = _keyValueService.GetSetting(IsRenderLinkAllEnabledKey)?.Value.ToUpperInvariant() == "TRUE";
        }
    }
}
