/*
 * Holds a single Shell32 flag as a raw int bit value.
 */
namespace QuaraTix.Interop.Services.Constants
{
    public static class Shell32Flags
    {
        public const int KfFlagDontVerify = 0x00004000;
    }
}
