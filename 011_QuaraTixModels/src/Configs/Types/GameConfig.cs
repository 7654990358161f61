/*
 * Exposes V4.GameConfig under the unversioned Types namespace, adding no members.
 */
using Newtonsoft.Json;
using QuaraTix.Models.Configs.Types.V4;

namespace QuaraTix.Models.Configs.Types;

public record GameConfig : V4.GameConfig;
