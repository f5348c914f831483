/*
 * Graphics quality levels from low to max, in the order of GraphicsQualityMarks.
 */
namespace Assets.Scripts
{
    public enum GraphicsQuality
    {
        Low,
        Medium,
        Max
    }
}
