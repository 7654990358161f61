/*
 * Holds the upper bound of the volume scale, 1.0.
 */
namespace QuaraTix.Services.Constants;

public static class Volume
{
    public static readonly float Max = 1.0f;
}
