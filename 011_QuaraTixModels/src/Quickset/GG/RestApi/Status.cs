/*
 * Unwraps the JSON object under the status key into StatusContent.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.Quickset.GG.RestApi;

public record Status([property: JsonProperty("status")] StatusContent StatusContent);
