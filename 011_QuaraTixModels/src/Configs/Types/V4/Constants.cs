/*
 * Holds schema version 4 as a compile-time constant.
 */
namespace QuaraTix.Models.Configs.Types.V4

{
    public static class Constants

    {

        public const int SchemaVersion = 4;

    }

}
