/*
 * Applies a parametric EQ configuration to one effect of one repository.
 */
using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Configs
{
    public interface ICommonConfigSettings
    {
        void ApplyParametricEqSettings(string repositoryId, ParametricEQEffect effect, ParametricEQ parametricEQ);
    }
}
