using System;

namespace UnityFramework.API
{
    /// <summary>
    /// Provides functionality to register scenes and use them at the app.
    /// </summary>
    public interface IAppServicesScenes
    {
        /// <summary>
        /// Register scene.
        /// Each scene should be registered before you use it at application.
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="name">Name</param>
        void Register(int index, string name);

        /// <summary>
        /// Push additive scene.
        /// </summary>
        /// <param name="index">Scene index</param>
        void LoadAdditive(int index);

        /// <summary>
        /// Push additive scene.
        /// </summary>
        /// <param name="index">Scene index</param>
        /// <param name="loaded">Loaded callback action</param>
        void LoadAdditive(int index, Action loaded);

        /// <summary>
        /// Push additive scene.
        /// </summary>
        /// <param name="index">Scene index</param>
        /// <param name="showFacts">Should we show fact at loading screen scene</param>
        /// <param name="loaded">Loaded callback action</param>
        void LoadAdditive(int index, bool showFacts, Action loaded);

        /// <summary>
        /// Get index of previous scene.
        /// </summary>
        /// <returns>Scene index</returns>
        int GetPreviousScene();

        /// <summary>
        /// Gets active scene, returns -1 if no active scene.
        /// </summary>
        /// <returns>Scene index</returns>
        int GetActiveScene();

        /// <summary>
        /// Raised when scene loaded.
        /// </summary>
        event Action<int, string, float> SceneLoaded;

        /// <summary>
        /// Raised when scene unloaded.
        /// </summary>
        event Action<int> SceneUnloaded;

        /// <summary>
        /// Disable buttons navigation at current scene.
        /// </summary>
        void DisableNavigation();
    }
}
