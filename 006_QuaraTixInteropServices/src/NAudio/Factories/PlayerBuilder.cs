/*
 * Builds interop players by opening a sample reader for an audio file through the injected factory
 * and pairing it with a target device.
 */
using System;

using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;

namespace QuaraTix.Interop.Services.NAudio.Factories;

public class PlayerBuilder : IPlayerBuilder
{
    private readonly ISampleReaderFactory _streamFactory;

    public PlayerBuilder(ISampleReaderFactory streamFactory)
    {
        _streamFactory = streamFactory ?? throw new ArgumentNullException(nameof(streamFactory));
    }

    public IInteropPlayer GetPlayer(string fullPath, IMMDevice device)
    {
        if (string.IsNullOrEmpty(fullPath))
        {
            throw new ArgumentNullException(nameof(fullPath));
        }

        // The device is checked before the reader is requested, so a null device throws without
        // opening the file.
        return device is null
            ? throw new ArgumentNullException(nameof(device))
            : new NAudioPlayer(_streamFactory.GetReader(fullPath), device);
    }
}
