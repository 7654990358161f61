/*
 * Exposes V4.MediaConfig under the unversioned Types namespace, adding no members.
 */
using Newtonsoft.Json;
using QuaraTix.Models.Configs.Types.V4;

namespace QuaraTix.Models.Configs.Types;

public record MediaConfig : V4.MediaConfig;
