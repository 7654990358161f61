/*
 * Defines the string ids of the five audio repositories as constants, plus an array that gathers
 * them.
 */
using Newtonsoft.Json;

namespace QuaraTix.Models.AudioSettings
{
    public static class Constants
    {
        /// <summary>
        /// They follow the sonar backend definitions.
        /// MAPPINGS: eConsole == Game
        /// </summary>
        public static class RepositoryId
        {
            public const string ChatRender = "ChatRender";
            public const string ChatCapture = "ChatCapture";
            public const string Game = "Game";
            public const string Media = "Media";
            public const string Aux = "Aux";
            /// <summary>
            /// Order here puts Game before ChatCapture, unlike the declarations; readonly fixes the
            /// reference only, so elements stay writable.
            /// </summary>
            public static readonly string[] All =
            {
                ChatRender,
                Game,
                ChatCapture,
                Media,
                Aux
            };
        }
    }
}
