/*
 * Exposes V5.ChatCaptureConfig under the unversioned Types namespace, adding no members.
 */
using Newtonsoft.Json;
using QuaraTix.Models.Configs.Types.V5;

namespace QuaraTix.Models.Configs.Types;

public record ChatCaptureConfig : V5.ChatCaptureConfig;
