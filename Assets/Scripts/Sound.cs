/*
 * Sound effects; AudioSources.Get maps each one to its own AudioSource.
 */
namespace Assets.Scripts
{
    public enum Sound
    {
        ButtonClick,
        DialogSwishIn,
        DialogSwishOut,
        Error
    }
}
