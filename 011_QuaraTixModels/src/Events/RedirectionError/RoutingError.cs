/*
 * The unchecked cast keeps this high-bit value's bit pattern as a negative int.
 */
namespace QuaraTix.Models.Events.RedirectionError

{
    public enum RoutingError : int

    {

        AUDCLNT_E_DEVICE_INVALIDATED = unchecked((int)0x88890004),

    }

}
