/*
 * Holds five shared category labels (Aux, Chat, Gaming, MasterControl, Media), each null until
 * set.
 */
namespace QuaraTix.Models.Localization.QuaraTix
{
    public record CommonLocalizations
    {
        public string Aux { get; set; }

        public string Chat { get; set; }

        public string Gaming { get; set; }

        public string MasterControl { get; set; }

        public string Media { get; set; }
    }
}
