/*
 * Compares two floats, true only when their difference is strictly below epsilon.
 */
namespace QuaraTix.Services.Utils
{
    internal static class Math
    {
        internal static bool AlmostEqual(float a, float b, float epsilon = float.Epsilon)
        {
            return System.Math.Abs(a - b) < epsilon;
        }
    }
}
