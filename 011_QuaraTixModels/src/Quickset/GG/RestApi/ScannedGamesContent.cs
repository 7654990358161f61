/*
 * Binds the scannedGames JSON array to ScannedGames, a sequence of QuicksetApplication entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using QuaraTix.Models.Quickset.GG.Shared;

namespace QuaraTix.Models.Quickset.GG.RestApi;

public record ScannedGamesContent([property: JsonProperty("scannedGames")] IEnumerable<QuicksetApplication> ScannedGames);
