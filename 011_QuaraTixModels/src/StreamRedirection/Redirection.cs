/*
 * Numbering starts at 1, so default(Redirection) matches no member.
 */
namespace QuaraTix.Models.StreamRedirection
{
    public enum Redirection
    {
        Game = 1,
        Chat = 2,
        Mic = 3,
        MicMonitoring = 4,
    }
}
