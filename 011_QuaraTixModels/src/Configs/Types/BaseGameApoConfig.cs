/*
 * Exposes the abstract V4.BaseGameApoConfig under the Types namespace; V4.AuxConfig derives from
 * it.
 */
using Newtonsoft.Json;
using QuaraTix.Models.Configs.Types.V4;

namespace QuaraTix.Models.Configs.Types;

public abstract record BaseGameApoConfig : V4.BaseGameApoConfig;
