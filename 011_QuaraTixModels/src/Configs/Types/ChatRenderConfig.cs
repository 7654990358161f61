/*
 * Exposes V4.ChatRenderConfig under the unversioned Types namespace, adding no members.
 */
using Newtonsoft.Json;
using QuaraTix.Models.Configs.Types.V4;

namespace QuaraTix.Models.Configs.Types;

public record ChatRenderConfig : V4.ChatRenderConfig;
