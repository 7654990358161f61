/*
 * Builds the render-side APO redirection by filling an ApoRedirectionAdapter with delegates that
 * forward to the repository's non-chat stream redirection members, keyed by the redirection's
 * repository id. ApoRedirectionBase does all reading and writing through these delegates, so every
 * property access goes straight to the repository.
 */
using QuaraTix.AudioRepository.Interfaces;
using QuaraTix.Interop.Services.Models;
using QuaraTix.Models;
using QuaraTix.Models.Redirection;

namespace QuaraTix.Services.Redirections.RedirectionEngines;

/// <summary>
/// The filter redirection is responsible for managing redirections with an APO
/// render or capture endpoint.
/// </summary>
public class ApoRenderRedirection : ApoRedirectionBase
{
    public ApoRenderRedirection(
        RedirectionId redirectionId,
        IAudioRepository audioRepository)
        : base(redirectionId, CreateApoRedirectionAdapter(redirectionId.ToRepositoryId(), audioRepository))
    {
        // Runs after the base constructor. The adapter lambdas only capture the repository and
        // never call it, so a null repository is first rejected here.
        ArgumentNullException.ThrowIfNull(audioRepository, nameof(audioRepository));
    }

    #region Private Methods

    private static ApoRedirectionAdapter CreateApoRedirectionAdapter(string repositoryId, IAudioRepository audioRepository)
    {
        // Here the primary slots map to the plain stream redirection values and the "2" slots map
        // to the auxiliary output. The base class sets State and State2 together and reports the
        // redirection as enabled if either one is true.
        return new ApoRedirectionAdapter
        {
            GetDeviceId = () => audioRepository.GetStreamRedirectionDeviceId(repositoryId),
            SetDeviceId = value => audioRepository.SetStreamRedirectionDeviceId(repositoryId, value),
            GetLinearGain = () => audioRepository.GetStreamRedirectionLinearGain(repositoryId),
            SetLinearGain = value => audioRepository.SetStreamRedirectionLinearGain(repositoryId, value),
            GetMute = () => audioRepository.GetStreamRedirectionMute(repositoryId),
            SetMute = value => audioRepository.SetStreamRedirectionMute(repositoryId, value),

            GetDeviceId2 = () => audioRepository.GetStreamRedirectionDeviceId2(repositoryId),
            SetDeviceId2 = value => audioRepository.SetStreamRedirectionDeviceId2(repositoryId, value),
            GetLinearGain2 = () => audioRepository.GetStreamRedirectionLinearGain2(repositoryId),
            SetLinearGain2 = value => audioRepository.SetStreamRedirectionLinearGain2(repositoryId, value),
            GetMute2 = () => audioRepository.GetStreamRedirectionMute2(repositoryId),
            SetMute2 = value => audioRepository.SetStreamRedirectionMute2(repositoryId, value),

            // State.
            GetState = () => audioRepository.GetStreamRedirectionState(repositoryId),
            SetState = value => audioRepository.SetStreamRedirectionState(repositoryId, value),
            GetState2 = () => audioRepository.GetStreamRedirectionState2(repositoryId),
            SetState2 = value => audioRepository.SetStreamRedirectionState2(repositoryId, value)
        };
    }

    #endregion Private Methods
}
