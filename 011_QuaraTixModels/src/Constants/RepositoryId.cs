namespace QuaraTix.Models.Constants
{
    /// <summary>Constants for audio repository ids.</summary>
    public static class RepositoryId
    {
        /// <summary>Unique string for the Chat Render device repository.</summary>
        public const string ChatRender = "ChatRender";

        /// <summary>Unique string for the Chat Capture device repository.</summary>
        public const string ChatCapture = "ChatCapture";

        /// <summary>Unique string for the Game device repository.</summary>
        public const string Game = "Game";

        /// <summary>Unique string for the Media device repository.</summary>
        public const string Media = "Media";

        /// <summary>Unique string for the Aux device repository.</summary>
        public const string Aux = "Aux";

        /// <summary>Array of all device repository ids.</summary>
        public static readonly string[] All = [ChatRender, Game, ChatCapture, Media, Aux];
    }
}
