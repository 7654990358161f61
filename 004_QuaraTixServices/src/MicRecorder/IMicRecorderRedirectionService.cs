/*
 * Declares setting up, starting and stopping microphone recorder redirection.
 */
namespace QuaraTix.Services.MicRecorder
{
    public interface IMicRecorderRedirectionService
    {
        void SetRedirection();

        void Start();

        void Stop();
    }
}
