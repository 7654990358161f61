#nullable enable

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.Types;
using QuaraTix.Models.Entities;
using Config = QuaraTix.Models.Entities.Config;

namespace QuaraTix.Database
{
    /// <summary>
    /// The configs that a new database starts with: each virtual device's default preset, selected.
    /// The services expect every device to have a selected config, and fall back to these ids
    /// (ConfigsService's default presets) when the selected one is deleted. Their data are the
    /// device's default settings at its latest schema version.
    /// </summary>
    public static class ConfigSeed
    {
        private const string Name = "Default";
        private const string Image = "sonar.svg";

        public static IEnumerable<Config> Rows =>
            new[]
            {
                Preset("bff7e90b-03db-49ea-bf29-10a909825c0d", VirtualAudioDevice.Game, new GameConfig(), 5),
                Preset("cf261e8e-3e83-4da0-bdd6-2391031bfb05", VirtualAudioDevice.ChatRender, new ChatRenderConfig(), 5),
                Preset("fb0f9987-dacf-410e-8752-f5ac8ad91353", VirtualAudioDevice.ChatCapture, new ChatCaptureConfig(), 6),
                Preset("bef7d9a1-5a46-4895-ac78-f05d36f5baf2", VirtualAudioDevice.Media, new MediaConfig(), 5),
                Preset("c7fcef93-d1f3-447d-b61b-6c9051d60ac4", VirtualAudioDevice.Aux, new AuxConfig(), 5),
            };

        private static Config Preset(string id, VirtualAudioDevice vad, VadConfig data, int schemaVersion)
        {
            var json = JsonConvert.SerializeObject(data);
            return new Config
            {
                Id = new Guid(id),
                Name = Name,
                VirtualAudioDevice = vad,
                Data = json,
                DefaultData = json,
                DefaultDataLastUpdate = DateTime.UtcNow,
                SchemaVersion = schemaVersion,
                IsPreset = true,
                Image = Image,
                FavoritePosition = -1,
                IsSelected = new SelectedConfig { ConfigId = new Guid(id), VirtualAudioDevice = vad }
            };
        }
    }
}
