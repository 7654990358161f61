/*
 * Creates players by handing the injected builder, together with the requested sample, device and
 * role, to a new Player instance.
 */
using QuaraTix.Interop.Services.Interfaces.MMDeviceAPI;
using QuaraTix.Interop.Services.NAudio.Factories;
using QuaraTix.Models.AudioSamples;
using QuaraTix.Models.AudioSettings;
using System;

namespace QuaraTix.Services.AudioSamplePlayer.AudioPlayer
{
    public class PlayerFactory : IPlayerFactory
    {
        private readonly IPlayerBuilder _playerBuilder;

        public PlayerFactory(IPlayerBuilder playerBuilder)
        {
            _playerBuilder = playerBuilder ?? throw new ArgumentNullException(nameof(playerBuilder));
        }

        public IPlayer GetPlayer(IMMDevice device, DeviceRole role, AudioSample sample)
        {
            // Each call builds a fresh Player and caches nothing, so every player from this
            // factory shares the one builder.
            return new Player(_playerBuilder, sample, device, role);
        }
    }
}
