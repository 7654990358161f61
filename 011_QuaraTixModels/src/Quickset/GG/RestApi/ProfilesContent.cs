/*
 * Reads the JSON array loadouts into Profiles, a sequence of QuicksetProfile items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using QuaraTix.Models.Quickset.GG.Shared;

namespace QuaraTix.Models.Quickset.GG.RestApi;

public record ProfilesContent([property: JsonProperty("loadouts")] IEnumerable<QuicksetProfile> Profiles);
