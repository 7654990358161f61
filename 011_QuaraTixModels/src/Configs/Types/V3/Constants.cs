/*
 * Holds schema version 3 as a compile-time constant.
 */
namespace QuaraTix.Models.Configs.Types.V3

{
    public static class Constants

    {

        public const int SchemaVersion = 3;

    }

}
