/*
 * Holds schema version 1 as a compile-time constant.
 */
namespace QuaraTix.Models.Configs.Types.V1

{
    public static class Constants

    {

        public const int SchemaVersion = 1;

    }

}
