/*
 * Hands out the config upgrader matching a Config's virtual audio device. Each upgrader is created
 * on first request and cached in its own field, so later calls for the same device get that same
 * instance, and all upgraders share the factory's logger.
 */
using System;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using QuaraTix.Services.ConfigUpgrade.ChatCapture;
using QuaraTix.Services.ConfigUpgrade.ChatRender;
using QuaraTix.Services.ConfigUpgrade.Game;

namespace QuaraTix.Services.ConfigUpgrade
{
    public class VadConfigUpgraderFactory : IVadConfigUpgraderFactory
    {
        private readonly ILogger _logger;
        private IVadConfigUpgrader _gameConfigUpgrader;
        private IVadConfigUpgrader _chatCaptureConfigUpgrader;
        private IVadConfigUpgrader _chatRenderConfigUpgrader;

        public VadConfigUpgraderFactory(ILogger logger)
        {
            // A null logger is not rejected here; the upgrader constructors throw
            // ArgumentNullException when one is first built.
            _logger = logger;
        }

        public IVadConfigUpgrader GetUpgrader(Config config)
        {
            if (config is null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            switch (config.VirtualAudioDevice)
            {
                case VirtualAudioDevice.Game:
                    // The assignment inside ?? runs only while the field is still null, so
                    // construction happens once per device.
                    return _gameConfigUpgrader ?? (_gameConfigUpgrader = new GameConfigUpgrader(_logger));

                case VirtualAudioDevice.ChatCapture:
                    return _chatCaptureConfigUpgrader ??
                           (_chatCaptureConfigUpgrader = new ChatCaptureConfigUpgrader(_logger));

                case VirtualAudioDevice.ChatRender:
                    return _chatRenderConfigUpgrader ??
                           (_chatRenderConfigUpgrader = new ChatRenderConfigUpgrader(_logger));

                default:
                    // Any device other than Game, ChatCapture or ChatRender has no upgrader.
                    throw new ArgumentOutOfRangeException(nameof(config), config.VirtualAudioDevice,
                        "unknown virtual audio device");
            }
        }
    }
}
