/*
 * Names five cases: out of bounds, or one of four segments.
 */
namespace UnityFramework.Extensions
{
    public enum NumericQuadSegment
    {
        OutOfBounds,
        First,
        Second,
        Third,
        Fourth
    }
}
