/*
 * Holds schema-version-3 game audio settings on the VadConfig base: boost and clarity states,
 * smart volume, gain, a ten-band parametric equalizer, surround channel placement and reverb gain.
 * Each property has a default and a fixed JSON key, and PrintMembers appends them after the base
 * members.
 */
using Newtonsoft.Json;
using QuaraTix.Models.AudioSettings;
using System.Text;

namespace QuaraTix.Models.Configs.Types.V3;

public record GameConfig : VadConfig {
	[JsonIgnore]
	public new const int SchemaVersion = 3;

	[JsonProperty("bassBoostState")]
	public StateWithFloatValue BassBoostState { get; set; } = new(false, 0.0f);
	[JsonProperty("trebleBoostState")]
	public StateWithFloatValue TrebleBoostState { get; set; } = new(false, 0.0f);
	[JsonProperty("voiceClarityState")]
	public StateWithFloatValue VoiceClarityState { get; set; } = new(false, 0.0f);
	[JsonProperty("smartVolume")]
	public SmartVolume SmartVolume { get; set; } = new(false, 0.0f, SmartVolume.LoudnessType.Balanced);
	[JsonProperty("generalGain")]
	public float GeneralGain { get; set; } = 0.0f;
	/// <summary>
	/// Five bands start enabled at 35, 120, 1000, 6000 and 18000, and five start disabled at 1000
	/// through 16000 in doubling steps. Every band uses 0.7071 (about 1/√2), 0 and PeakingEQ.
	/// </summary>
	[JsonProperty("parametricEQ")]
	public ParametricEQ ParametricEQ { get; set; } = new(
		true,
		new Filter(true, 0.7071f, 35, 0, Filter.FilterType.PeakingEQ),
		new Filter(true, 0.7071f, 120, 0, Filter.FilterType.PeakingEQ),
		new Filter(true, 0.7071f, 1000, 0, Filter.FilterType.PeakingEQ),
		new Filter(true, 0.7071f, 6000, 0, Filter.FilterType.PeakingEQ),
		new Filter(true, 0.7071f, 18000, 0, Filter.FilterType.PeakingEQ),
		new Filter(false, 0.7071f, 1000, 0, Filter.FilterType.PeakingEQ),
		new Filter(false, 0.7071f, 2000, 0, Filter.FilterType.PeakingEQ),
		new Filter(false, 0.7071f, 4000, 0, Filter.FilterType.PeakingEQ),
		new Filter(false, 0.7071f, 8000, 0, Filter.FilterType.PeakingEQ),
		new Filter(false, 0.7071f, 16000, 0, Filter.FilterType.PeakingEQ)
	);
	[JsonProperty("virtualSurroundState")]
	public bool VirtualSurroundState { get; set; } = false;
	/// <summary>
	/// Left and right channels mirror each other with opposite signs (30/-30, 90/-90, 150/-150),
	/// Center and SubWoofer sit at 0, and every second value starts at 0.
	/// </summary>
	[JsonProperty("virtualSurroundChannels")]
	public SurroundChannels VirtualSurroundChannels { get; set; } = new SurroundChannels {
		FrontLeft = new(30, 0),
		FrontRight = new(-30, 0),
		Center = new(0, 0),
		SubWoofer = new(0, 0),
		RearLeft = new(150, 0),
		RearRight = new(-150, 0),
		SideLeft = new(90, 0),
		SideRight = new(-90, 0)
	};
	[JsonProperty("reverbGainDB")]
	public float ReverbGainDB { get; set; } = -6.0f;

	protected override bool PrintMembers(StringBuilder builder) {
		if (base.PrintMembers(builder)) {
			builder.Append(", ");
		}

		builder.Append("BassBoostState = ");
		builder.Append(BassBoostState);
		builder.Append(", TrebleBoostState = ");
		builder.Append(TrebleBoostState);
		builder.Append(", VoiceClarityState = ");
		builder.Append(VoiceClarityState);
		builder.Append(", SmartVolume = ");
		builder.Append(SmartVolume);
		builder.Append(", GeneralGain = ");
		// Float ToString follows the current culture, so the decimal separator in the output can
		// vary by machine.
		builder.Append(GeneralGain.ToString());
		builder.Append(", ParametricEQ = ");
		builder.Append(ParametricEQ);
		builder.Append(", VirtualSurroundState = ");
		builder.Append(VirtualSurroundState.ToString());
		builder.Append(", VirtualSurroundChannels = ");
		builder.Append(VirtualSurroundChannels);
		builder.Append(", ReverbGainDB = ");
		builder.Append(ReverbGainDB.ToString());

		// True signals a derived record to add a separator before its own members.
		return true;
	}
}
