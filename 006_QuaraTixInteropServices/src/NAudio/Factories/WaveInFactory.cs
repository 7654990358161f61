/*
 * Creates an NAudioRecorder for a file path and device after rejecting null arguments.
 */
using System;
using NAudio.Wave;
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;

namespace QuaraTix.Interop.Services.NAudio.Factories;

public class WaveInFactory : IWaveInFactory
{
    public IWaveIn GetWaveIn(string fullPath, IMMDevice device)
    {
        // Only null is rejected here, so an empty path is passed on to the recorder unchanged.
        if (fullPath is null)
        {
            throw new ArgumentNullException(nameof(fullPath));
        }

        return device is null
            ? throw new ArgumentNullException(nameof(device))
            : new NAudioRecorder(fullPath, device);
    }
}
