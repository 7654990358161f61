/*
 * Migrates chat-render virtual audio device configs to schema version 5. Upgrade validates the
 * config, then deserializes its Data JObject into the versioned model type that reflection found
 * for its version. It then falls through the switch cases, so each step's output feeds the next
 * V1→V2→V3→V4 extension method. Default data follows the same chain only when starting at version
 * 3 or below, and the version 4 step picks the image. The final case serializes both objects back
 * to JObjects on a new Config built from the input.
 */
using Newtonsoft.Json.Linq;
using QuaraTix.Logging;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs;
using QuaraTix.Models.Configs.LegacyAudioSettings;
using QuaraTix.Models.Configs.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using V1 = QuaraTix.Models.Configs.Types.V1;
using V2 = QuaraTix.Models.Configs.Types.V2;
using V3 = QuaraTix.Models.Configs.Types.V3;
using V4 = QuaraTix.Models.Configs.Types.V4;

namespace QuaraTix.Services.Configs.Upgrader.VadConfig.ChatRender;

// Inside the namespace, so that it wins over the namespace QuaraTix.Services.Configs.AudioSettings.
using AudioSettings = QuaraTix.Models.AudioSettings;

public class ChatRenderConfigUpgrader : IVadConfigUpgrader
{
    public int LatestVersion => LatestSchemaVersion;

    /// <summary>
    /// Must equal the number of the final switch case; the returned config is stamped with this
    /// value.
    /// </summary>
    private const int LatestSchemaVersion = 5;
    /// <summary>
    /// Passed to the validator together with the latest version before any conversion runs.
    /// </summary>
    private const VirtualAudioDevice UpgraderVirtualAudioDevice = VirtualAudioDevice.ChatRender;

    private readonly ILogger _logger;

    public ChatRenderConfigUpgrader(ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// The shown steps only read the input config; the upgraded result is a new Config instance.
    /// </summary>
    public Config Upgrade(Config config)
    {
        VadConfigUpgradeValidator.Validate(config, UpgraderVirtualAudioDevice, LatestVersion);

        return UpgradeToLatestVersion(config);
    }

    private Config UpgradeToLatestVersion(Config config)
    {
        _logger.Debug(
            $"Upgrading config: target version: '{LatestVersion}'; config version: '{config.SchemaVersion}'; config id: '{config.Id}'; config name: '{config.Name}'; config vad: '{config.VirtualAudioDevice}'");

        // Read as the model type mapped to the starting version, e.g. V2.ChatRenderConfig for
        // version 2. A version missing from the map throws KeyNotFoundException here, before the
        // switch runs, and non-JObject data throws ArgumentException.
        dynamic data = GetDataObject(config);
        // Left as the stored value when starting at version 4 or 5, so it is serialized back as it
        // came in.
        dynamic defaultData = config.DefaultData;
        // Stays empty unless the chain passes through case 4, so a config starting at version 5
        // gets an empty Image.
        var defaultImage = string.Empty;

        switch (config.SchemaVersion)
        {
            // Each case converts to the next version and jumps down with goto case. Starting at 2,
            // data goes V2→V3→V4, and default data is read as V2 and converted the same way; case
            // 4 then sets the image and case 5 builds the result.
            case 1:
                data = ((V1.ChatRenderConfig)data).Upgrade();
                // The raw default data is replaced by a typed version 1 model, since only typed
                // objects have an Upgrade extension.
                defaultData = GetDefaultDataObject<V1.ChatRenderConfig>(config);
                defaultData = ((V1.ChatRenderConfig)defaultData).Upgrade();
                goto case 2;
            case 2:
                data = ((V2.ChatRenderConfig)data).Upgrade();
                // The guard keeps the V2 object produced in case 1 instead of rereading the stored
                // version 1 JSON as V2.
                if (config.SchemaVersion == 2) defaultData = GetDefaultDataObject<V2.ChatRenderConfig>(config);
                defaultData = ((V2.ChatRenderConfig)defaultData).Upgrade();
                goto case 3;
            case 3:
                data = ((V3.ChatRenderConfig)data).Upgrade();
                // Default data is only converted when starting at version 3 or lower, and it is
                // read as the model type of the starting version. From version 4 on, the stored
                // default data is written back unchanged.
                if (config.SchemaVersion == 3) defaultData = GetDefaultDataObject<V3.ChatRenderConfig>(config);
                defaultData = ((V3.ChatRenderConfig)defaultData).Upgrade();
                goto case 4;
            case 4:
                // Version 4 data needs no conversion; only the image is chosen, with presets
                // getting the preset image.
                defaultImage = config.IsPreset
                    ? Constants.Config.DefaultPresetImage
                    : Constants.Config.DefaultChatRenderImage;
                goto case 5;

            case 5:
                // Data here is either a V4 model or a version 5 model read directly, and both are
                // written out under the version 5 number.
                return new Config(config)
                {
                    SchemaVersion = LatestVersion,
                    Data = JObject.FromObject(data),
                    DefaultData = JObject.FromObject(defaultData),
                    Image = defaultImage
                };

            default:
                // Reached only for a version that is in the type map but outside 1 to 5.
                throw new ArgumentOutOfRangeException(nameof(config), config.SchemaVersion,
                    $"Config schema version: ({config.SchemaVersion}) out of [1, {LatestVersion}]");
        }
    }

    private static object GetDataObject(Config config)
    {
        // Data must already be a JObject; any other stored shape is rejected rather than
        // converted.
        if (config.Data is not JObject jObject) throw new ArgumentException("unexpected data format", nameof(config));

        var type = GetDataModelType(config);

        return jObject.ToObject(type);
    }

    private static object GetDefaultDataObject<T>(Config config)
    {
        // Unlike GetDataObject, the target type comes from the caller, because default data is
        // read as the starting version's model.
        return config.DefaultData is not JObject jObject
            ? throw new ArgumentException("unexpected data format", nameof(config))
            : jObject.ToObject<T>();
    }

    // Dynamically build (and cache) schema-version-to-DataModelType's C# type map
    private static readonly Dictionary<int, Type> _schemaVersionDataModelTypes = GetDataModelTypeDictionary();

    private static Type GetDataModelType(Config config)
    {
        return _schemaVersionDataModelTypes[config.SchemaVersion];
    }

    private static int GetSchemaVersion(Type type)
    {
        // Reads the compile-time value of a public SchemaVersion constant; a type without such a
        // field maps to 0.
        return (int)(type.GetField("SchemaVersion")?.GetRawConstantValue() ?? 0);
    }

    private static Dictionary<int, Type> GetDataModelTypeDictionary()
    {
        // Scans the public types in the assembly holding ChatRenderConfig for every type with that
        // simple name, whatever its namespace. Single throws if two types report the same version.
        // This runs once, when the static field is initialized.
        return Assembly.GetAssembly(typeof(ChatRenderConfig)).GetExportedTypes()
            .Where(type => type.Name == "ChatRenderConfig")
            .GroupBy(type => GetSchemaVersion(type))
            .Select(versionedTypes =>
                new
                {
                    SchemaVersion = versionedTypes.Key,
                    DataModelType = versionedTypes.Single()
                })
            .ToDictionary(x => x.SchemaVersion, x => x.DataModelType);
    }
}

public static class V1Extensions
{
    // ReSharper disable once InconsistentNaming
    public static V2.ChatRenderConfig Upgrade(this V1.ChatRenderConfig config)
    {
        ArgumentNullException.ThrowIfNull(config, nameof(config));

        // Each V1 state is rebuilt through a StateWithFloatValue constructor and the equalizer
        // through an Equalizer constructor; no new fields are added at this step.
        return new V2.ChatRenderConfig
        {
            GlobalEnableState = config.GlobalEnableState,
            AutomaticNoiseGateState = new StateWithFloatValue(config.AutomaticNoiseGateState),
            ImpactNoiseReductionState = new StateWithFloatValue(config.ImpactNoiseReductionState),
            NoiseGateState = new StateWithFloatValue(config.NoiseGateState),
            NoiseReductionState = new StateWithFloatValue(config.NoiseReductionState),
            VolumeStabilizerState = new StateWithFloatValue(config.VolumeStabilizerState),
            Equalizer = new Equalizer(config.Equalizer)
        };
    }
}

public static class V2Extensions
{
    // ReSharper disable once InconsistentNaming
    public static V3.ChatRenderConfig Upgrade(this V2.ChatRenderConfig config)
    {
        ArgumentNullException.ThrowIfNull(config, nameof(config));

        return new V3.ChatRenderConfig
        {
            GlobalEnableState = config.GlobalEnableState,
            AutomaticNoiseGateState = new StateWithFloatValue(config.AutomaticNoiseGateState),
            ImpactNoiseReductionState = new StateWithFloatValue(config.ImpactNoiseReductionState),
            NoiseGateState = new StateWithFloatValue(config.NoiseGateState),
            NoiseReductionState = new StateWithFloatValue(config.NoiseReductionState),
            VolumeStabilizerState = new StateWithFloatValue(config.VolumeStabilizerState),
            NoiseCancelingState = new StateWithFloatValue(config.NoiseCancelingState),
            ParametricEQ = new AudioSettings.ParametricEQ(config.Equalizer.IsEnabled,
                new AudioSettings.Filter(true, 0.7071f, 31, config.Equalizer.ThirtyOneHz,
                    AudioSettings.Filter.FilterType.LowShelving),
                new AudioSettings.Filter(true, 0.7071f, 62, config.Equalizer.SixtyTwoHz,
                    AudioSettings.Filter.FilterType.PeakingEQ),
                new AudioSettings.Filter(true, 0.7071f, 125, config.Equalizer.OneHundredTwentyFiveHz,
                    AudioSettings.Filter.FilterType.PeakingEQ),
                new AudioSettings.Filter(true, 0.7071f, 250, config.Equalizer.TwoHundredFiftyHz,
                    AudioSettings.Filter.FilterType.PeakingEQ),
                new AudioSettings.Filter(true, 0.7071f, 500, config.Equalizer.FiveHundredHz,
                    AudioSettings.Filter.FilterType.PeakingEQ),
                new AudioSettings.Filter(true, 0.7071f, 1000, config.Equalizer.OnekHz,
                    AudioSettings.Filter.FilterType.PeakingEQ),
                new AudioSettings.Filter(true, 0.7071f, 2000, config.Equalizer.TwokHz,
                    AudioSettings.Filter.FilterType.PeakingEQ),
                new AudioSettings.Filter(true, 0.7071f, 4000, config.Equalizer.FourkHz,
                    AudioSettings.Filter.FilterType.PeakingEQ),
                new AudioSettings.Filter(true, 0.7071f, 8000, config.Equalizer.EightkHz,
                    AudioSettings.Filter.FilterType.PeakingEQ),
                new AudioSettings.Filter(true, 0.7071f, 16000, config.Equalizer.SixteenkHz,
                    AudioSettings.Filter.FilterType.HighShelving))
        };
    }
}

public static class V3Extensions
{
    // ReSharper disable once InconsistentNaming
    public static V4.ChatRenderConfig Upgrade(this V3.ChatRenderConfig config)
    {
        ArgumentNullException.ThrowIfNull(config, nameof(config));

        return new V4.ChatRenderConfig
        {
            GlobalEnableState = config.GlobalEnableState,
            AutomaticNoiseGateState = new StateWithFloatValue(config.AutomaticNoiseGateState),
            ImpactNoiseReductionState = new StateWithFloatValue(config.ImpactNoiseReductionState),
            NoiseGateState = new StateWithFloatValue(config.NoiseGateState),
            NoiseReductionState = new StateWithFloatValue(config.NoiseReductionState),
            VolumeStabilizerState = new StateWithFloatValue(config.VolumeStabilizerState),
            NoiseCancelingState = new StateWithFloatValue(false, config.NoiseCancelingState.Value),
            ParametricEQ = config.ParametricEQ
        };
    }
}
