/*
 * Music tracks; AudioSources.Get maps each one to its AudioSource.
 */
namespace Assets.Scripts
{
    public enum Music
    {
        Intro,
        Level
    }
}
