/*
 * Holds schema version 5 as a compile-time constant.
 */
namespace QuaraTix.Models.Configs.Types.V5

{
    public static class Constants

    {

        public const int SchemaVersion = 5;

    }

}
