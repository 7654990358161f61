/*
 * Exposes the abstract V5.BaseCaptureConfig under the unversioned Types namespace name.
 */
using Newtonsoft.Json;
using QuaraTix.Models.Configs.Types.V5;

namespace QuaraTix.Models.Configs.Types;

public abstract record BaseCaptureConfig : V5.BaseCaptureConfig;
