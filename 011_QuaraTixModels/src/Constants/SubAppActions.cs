/*
 * Groups string tag constants under SubAppActions.Tag; because they are const, their values are
 * copied into the calling code at compile time.
 */
namespace QuaraTix.Models.Constants

{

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
