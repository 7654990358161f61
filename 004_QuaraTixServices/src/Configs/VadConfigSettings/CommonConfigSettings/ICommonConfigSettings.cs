using QuaraTix.Models.AudioSettings;

namespace QuaraTix.Services.Configs.VadConfigSettings.CommonConfigSettings
{
    /// <summary>
    /// Settings applied in the same way by every virtual audio device config.
    /// </summary>
    public interface ICommonConfigSettings
    {
        /// <summary>
        /// Applies the parametric eq.
        /// </summary>
        /// <param name="repositoryId">The repository.</param>
        /// <param name="effect">Indicates if equalizer processing will be utilized.</param>
        /// <param name="parametricEQ">The parametric eq.</param>
        void ApplyParametricEqSettings(
            string repositoryId,
            ParametricEQEffect effect,
            ParametricEQ parametricEQ);
    }
}
