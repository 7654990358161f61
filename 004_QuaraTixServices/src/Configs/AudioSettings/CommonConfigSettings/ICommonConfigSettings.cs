/*
 * Declares applying a ParametricEQ to a given effect within the repository named by repositoryId.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Configs.AudioSettings.CommonConfigSettings;

public interface ICommonConfigSettings
{
    void ApplyParametricEqSettings(string repositoryId, ParametricEQEffect effect, ParametricEQ parametricEQ);
}
