using UnityFramework.ApplicationServices;

namespace UnityFramework.API
{
    /// <summary>
    /// Service to instanciate objects.
    /// </summary>
    public interface IPrefabFactory
    {
        /// <summary>
        /// Instanciates new instance of object.
        /// </summary>
        /// <returns>PrefabInstance object</returns>
        PrefabInstance Instantiate();

        /// <summary>
        /// Releases the factory.
        /// </summary>
        void Dispose();
    }
}
