/*
 * Eight speaker channel positions with implicit values 0 through 7.
 */
namespace QuaraTix.Models.AudioSettings

{
    public enum Channel

    {

        FrontLeft,

        FrontRight,

        Center,

        SubWoofer,

        RearLeft,

        RearRight,

        SideLeft,

        SideRight,

    }

}
