/*
 * Marks schema version 3 for chat render settings, which add no members and leave printing to
 * BaseCaptureConfig.
 */
using Newtonsoft.Json;
using System.Text;

namespace QuaraTix.Models.Configs.Types.V3;

public record ChatRenderConfig : BaseCaptureConfig {
	[JsonIgnore]
	public new const int SchemaVersion = 3;

	protected override bool PrintMembers(StringBuilder builder) {
		return base.PrintMembers(builder);
	}
}
