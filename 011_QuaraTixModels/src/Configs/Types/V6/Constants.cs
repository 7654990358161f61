/*
 * Holds schema version 6 as a compile-time constant.
 */
namespace QuaraTix.Models.Configs.Types.V6

{
    public static class Constants

    {

        public const int SchemaVersion = 6;

    }

}
