/*
 * Describes one engine action for Newtonsoft JSON, with property names written in camelCase, so
 * ActionName serializes as actionName.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraTix.Models.SubAppActions
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record EngineAction
    {
        public Guid Id { get; set; }
        public string ActionName { get; set; }
        public string ActionType { get; set; }

        /// <summary>
        /// Starts as an empty array, so a newly built action has no null Tags.
        /// </summary>
        public IEnumerable<string> Tags { get; init; } = Array.Empty<string>();
        public object Value { get; set; }
        public Metadata Metadata { get; set; }
        public Localization Localization { get; set; }
    }

}
