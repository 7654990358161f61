/*
 * Groups fixed values for the models: an application name, a sentinel config position and tag
 * strings for sub-application actions, each held in its own nested static class.
 */
namespace QuaraTix.Models
{
    public static class Constants
    {
        public static class SubApplication
        {
            /// <summary>
            /// Hard coded value to identify this application in Sonar lr application list.
            /// </summary>
            public static readonly string APP_NAME = "sonar";
        }

        public static class Configs
        {
            /// <summary>
            /// The value -1 marks an entry that holds no favorite position.
            /// </summary>
            public const int NonFavoritePosition = -1;
        }

        public static class SubAppActions
        {
            public static class Tag
            {
                public const string SonarStreamer = "sonar-streamer";
                public const string SonarClassic = "sonar-classic";
                public const string StreamerMic = "streamer-mic";
                public const string Controller = "controller";
            }
        }
    }
}
