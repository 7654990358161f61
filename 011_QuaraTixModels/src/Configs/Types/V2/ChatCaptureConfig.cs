/*
 * Holds the schema-version-2 chat capture processing settings on top of the VadConfig base record.
 * Newtonsoft.Json writes them under fixed keys, and PrintMembers adds them after the base members
 * in the record's generated ToString.
 */
using Newtonsoft.Json;
using QuaraTix.Models.AudioSettings;
using QuaraTix.Models.Configs.LegacyAudioSettings;
using System.Text;

namespace QuaraTix.Models.Configs.Types.V2;

public record ChatCaptureConfig : VadConfig {
	[JsonIgnore]
	public new const int SchemaVersion = 2;

	/// <summary>
	/// The attributes fix the JSON keys, so a property can be renamed without breaking saved data,
	/// but changing a key string breaks it.
	/// </summary>
	[JsonProperty("noiseReductionState")]
	public StateWithFloatValue NoiseReductionState { get; set; } = new(false, 0);
	[JsonProperty("volumeStabilizerState")]
	public StateWithFloatValue VolumeStabilizerState { get; set; } = new(false, 0);
	[JsonProperty("noiseGateState")]
	public StateWithFloatValue NoiseGateState { get; set; } = new(false, -60);
	[JsonProperty("automaticNoiseGateState")]
	public StateWithFloatValue AutomaticNoiseGateState { get; set; } = new(false, 3);
	[JsonProperty("equalizer")]
	public Equalizer Equalizer { get; set; } = new() { IsEnabled = true };
	[JsonProperty("impactNoiseReductionState")]
	public StateWithFloatValue ImpactNoiseReductionState { get; set; } = new(false, 0);
	[JsonProperty("noiseCancelingState")]
	public StateWithFloatValue NoiseCancelingState { get; set; } = new(false, 0.9f);

	protected override bool PrintMembers(StringBuilder builder) {
		// The base members print first, and the comma is added only when the base reports it wrote
		// something, which avoids a leading separator.
		if (base.PrintMembers(builder)) {
			builder.Append(", ");
		}

		builder.Append("NoiseReductionState = ");
		builder.Append(NoiseReductionState);
		builder.Append(", VolumeStabilizerState = ");
		builder.Append(VolumeStabilizerState);
		builder.Append(", NoiseGateState = ");
		builder.Append(NoiseGateState);
		builder.Append(", AutomaticNoiseGateState = ");
		builder.Append(AutomaticNoiseGateState);
		builder.Append(", Equalizer = ");
		builder.Append(Equalizer);
		builder.Append(", ImpactNoiseReductionState = ");
		builder.Append(ImpactNoiseReductionState);
		builder.Append(", NoiseCancelingState = ");
		builder.Append(NoiseCancelingState);

		// Returning true tells a derived record's PrintMembers to add its own separator.
		return true;
	}
}
