/*
 * Four named submarine sizes; by declaration order Small is 0 and Huge is 3.
 */
namespace Assets.Scripts
{
    public enum SubmarineSize
    {
        Small,
        Medium,
        Large,
        Huge
    }
}
