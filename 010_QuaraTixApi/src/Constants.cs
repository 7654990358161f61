/*
 * Defines MAX_PORT_BIND_TRIES, one shared read-only integer limit set to ten.
 */
namespace QuaraTix.Api;

public static class Constants
{
    public static readonly int MAX_PORT_BIND_TRIES = 10;
}
