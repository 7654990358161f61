/*
 * Hands out the upgrader for a config's virtual audio device. Each of the five devices has its own
 * field, filled on first request and reused afterwards. So one factory keeps at most one upgrader
 * per device, and all of them share the logger given at construction.
 */
using System;
using QuaraTix.Logging;
using QuaraTix.Models.Configs;
using QuaraTix.Services.Configs.Upgrader.VadConfig.Auxiliary;
using QuaraTix.Services.Configs.Upgrader.VadConfig.ChatCapture;
using QuaraTix.Services.Configs.Upgrader.VadConfig.ChatRender;
using QuaraTix.Services.Configs.Upgrader.VadConfig.Game;
using QuaraTix.Services.Configs.Upgrader.VadConfig.Media;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig;

public class VadConfigUpgraderFactory : IVadConfigUpgraderFactory
{
    private readonly ILogger _logger;

    private IVadConfigUpgrader _gameConfigUpgrader;
    private IVadConfigUpgrader _chatCaptureConfigUpgrader;
    private IVadConfigUpgrader _chatRenderConfigUpgrader;
    private IVadConfigUpgrader _mediaConfigUpgrader;
    private IVadConfigUpgrader _auxConfigUpgrader;

    public VadConfigUpgraderFactory(ILogger logger)
    {
        // The logger is not checked here; the Game and Media upgraders throw ArgumentNullException
        // for a null logger when they are first created.
        _logger = logger;
    }

    public IVadConfigUpgrader GetUpgrader(Config config)
    {
        ArgumentNullException.ThrowIfNull(config, nameof(config));

        // Dispatch uses only the device, and the config's version is left to the chosen upgrader's
        // validation. Unknown devices throw ArgumentOutOfRangeException.
        return config.VirtualAudioDevice switch
        {
            VirtualAudioDevice.Game => GetGameConfigUpgrader(),
            VirtualAudioDevice.ChatCapture => GetChatCaptureConfigUpgrader(),
            VirtualAudioDevice.ChatRender => GetChatRenderConfigUpgrader(),
            VirtualAudioDevice.Media => GetMediaConfigUpgrader(),
            VirtualAudioDevice.Aux => GetAuxConfigUpgrader(),
            _ => throw new ArgumentOutOfRangeException(nameof(config), config.VirtualAudioDevice, "unknown virtual audio device")
        };
    }

    private IVadConfigUpgrader GetGameConfigUpgrader()
    {
        // The null-coalescing assignment creates the upgrader only while the field is still null,
        // then returns the cached instance.
        return _gameConfigUpgrader ??= new GameConfigUpgrader(_logger);
    }

    private IVadConfigUpgrader GetChatCaptureConfigUpgrader()
    {
        return _chatCaptureConfigUpgrader ??= new ChatCaptureConfigUpgrader(_logger);
    }

    private IVadConfigUpgrader GetChatRenderConfigUpgrader()
    {
        return _chatRenderConfigUpgrader ??= new ChatRenderConfigUpgrader(_logger);
    }

    private IVadConfigUpgrader GetMediaConfigUpgrader()
    {
        return _mediaConfigUpgrader ??= new MediaConfigUpgrader(_logger);
    }

    private IVadConfigUpgrader GetAuxConfigUpgrader()
    {
        return _auxConfigUpgrader ??= new AuxConfigUpgrader(_logger);
    }
}
