/*
 * Builds the capture-side APO redirection by filling an ApoRedirectionAdapter with delegates that
 * forward to the repository's chat stream members, all keyed by the redirection's repository id.
 * ApoRedirectionBase then reads and writes every output, auxiliary output and state value through
 * these delegates, so nothing is cached here and each property access reaches the repository.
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
public class ApoCaptureRedirection : ApoRedirectionBase
{
    public ApoCaptureRedirection(
        RedirectionId redirectionId,
        IAudioRepository audioRepository)
        : base(redirectionId, CreateApoRedirectionAdapter(redirectionId.ToRepositoryId(), audioRepository))
    {
        // The base constructor has already run when this check happens, because base arguments are
        // evaluated first. Building the adapter only captures the repository in lambdas and never
        // calls it, so a null repository gets this far and is rejected here.
        ArgumentNullException.ThrowIfNull(audioRepository, nameof(audioRepository));
    }

    #region Private Methods

    private static ApoRedirectionAdapter CreateApoRedirectionAdapter(string repositoryId, IAudioRepository audioRepository)
    {
        // The unnumbered slots feed the base class's primary output properties and the "2" slots
        // feed its auxiliary ones. Both state setters are called together by the base IsEnabled
        // setter, while the getters are combined with OR.
        return new ApoRedirectionAdapter
        {
            GetDeviceId = () => audioRepository.GetStreamRedirectionChatDeviceId(repositoryId),
            SetDeviceId = value => audioRepository.SetStreamRedirectionChatDeviceId(repositoryId, value),
            GetLinearGain = () => audioRepository.GetStreamRedirectionChatLinearGain(repositoryId),
            SetLinearGain = value => audioRepository.SetStreamRedirectionChatLinearGain(repositoryId, value),
            GetMute = () => audioRepository.GetStreamRedirectionChatMute(repositoryId),
            SetMute = value => audioRepository.SetStreamRedirectionChatMute(repositoryId, value),

            GetDeviceId2 = () => audioRepository.GetStreamRedirectionChatDeviceId2(repositoryId),
            SetDeviceId2 = value => audioRepository.SetStreamRedirectionChatDeviceId2(repositoryId, value),
            GetLinearGain2 = () => audioRepository.GetStreamRedirectionChatLinearGain2(repositoryId),
            SetLinearGain2 = value => audioRepository.SetStreamRedirectionChatLinearGain2(repositoryId, value),
            GetMute2 = () => audioRepository.GetStreamRedirectionChatMute2(repositoryId),
            SetMute2 = value => audioRepository.SetStreamRedirectionChatMute2(repositoryId, value),

            // State.
            GetState = () => audioRepository.GetStreamRedirectionChatState(repositoryId),
            SetState = value => audioRepository.SetStreamRedirectionChatState(repositoryId, value),
            GetState2 = () => audioRepository.GetStreamRedirectionChatState2(repositoryId),
            SetState2 = value => audioRepository.SetStreamRedirectionChatState2(repositoryId, value)
        };
    }

    #endregion Private Methods
}
