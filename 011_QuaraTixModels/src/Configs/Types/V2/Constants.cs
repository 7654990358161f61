/*
 * Holds schema version 2 as a compile-time constant.
 */
namespace QuaraTix.Models.Configs.Types.V2

{
    public static class Constants

    {

        public const int SchemaVersion = 2;

    }

}
