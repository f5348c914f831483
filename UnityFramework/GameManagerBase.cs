/*
 * Base for game managers; each must implement Load.
 */
namespace UnityFramework
{
    public abstract class GameManagerBase
    {
        public abstract void Load();
    }
}
