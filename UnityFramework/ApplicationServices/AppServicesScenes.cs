/*
 * Navigates between registered scenes, loading each one additively beside the scene that holds the
 * application, one navigation at a time. LoadAdditive checks the request and starts a coroutine on
 * the application object. The coroutine waits until no loading screen is visible, shows it and
 * hides the splash. It then unloads the current content scene and unused assets, loads the new
 * scene, raises SceneUnloaded and SceneLoaded, hides the loading screen and runs the caller's
 * callback. Short fixed pauses between the steps spread the work over several frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityFramework.API;

namespace UnityFramework.ApplicationServices
{
    public class AppServicesScenes : IAppServicesScenes
    {
        private readonly ApplicationBase _app;
        /// <summary>
        /// Maps build index to the name used in log lines and in SceneLoaded; only registered
        /// indexes can be loaded.
        /// </summary>
        private readonly Dictionary<int, string> _scenes;
        /// <summary>
        /// Set while a coroutine runs, and cleared by the wrapping callback only when the coroutine
        /// reaches its end.
        /// </summary>
        private bool _loading;
        private int _previousScene;
        private bool _disabled;

        public AppServicesScenes(ApplicationBase app)
        {
            _app = app;
            _scenes = new Dictionary<int, string>();
        }

        public void Register(int index, string name)
        {
            _scenes[index] = name;
        }
        public void LoadAdditive(int index)
        {
            LoadAdditive(index, false, null);
        }
        public void LoadAdditive(int index, Action loaded)
        {
            LoadAdditive(index, false, loaded);
        }
        public void LoadAdditive(int index, bool showFacts, Action loaded)
        {
            // Requests are dropped, not queued: an unknown index logs an error, while a call made
            // during a running load or after DisableNavigation returns silently.
            if (_disabled)
                return;
            if (!_scenes.ContainsKey(index))
            {
                Log.Error("Scene with index '{0}' not found", index);
                return;
            }
            if (_loading)
                return;
            _loading = true;
            // The wrapper clears _loading before calling the caller's callback, so that callback
            // may itself start the next navigation.
            _app.StartCoroutine(LoadSceneCoroutine(index, showFacts, () =>
            {
                _loading = false;
                if (loaded != null)
                    loaded();
            }));
        }
        public int GetPreviousScene()
        {
            return _previousScene;
        }
        public int GetActiveScene()
        {
            // Returns the first loaded scene whose build index is above 0. Build index 0 is never
            // reported and so never unloaded, and a result of 0 means no content scene is loaded.
            for (var i = 0; i < SceneManager.sceneCount; ++i)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.buildIndex > 0)
                {
                    return scene.buildIndex;
                }
            }
            return 0;
        }
        public void DisableNavigation()
        {
            _disabled = true;
        }
        private IEnumerator LoadSceneCoroutine(int index, bool showFacts, Action loaded)
        {
            Log.Message("Scene {0} loading ...", _scenes[index]);

            yield return new WaitForSeconds(0.25f);

            while (_app.LoadingScreen.IsVisible)
            {
                yield return new WaitForEndOfFrame();
            }

            _app.LoadingScreen.Show(showFacts);

            yield return new WaitForSeconds(0.25f);

            _app.SplashScreen.Hide();

            yield return new WaitForSeconds(0.25f);

            // When no content scene is loaded (0), nothing is unloaded and the previous scene
            // becomes 0; the outgoing scene must also be registered, because its name is looked up
            // for the log.
            var oldScene = GetActiveScene();
            if (oldScene != 0)
            {
                var oldStart = DateTime.Now;
                yield return SceneManager.UnloadSceneAsync(oldScene);
                yield return Resources.UnloadUnusedAssets();
                Log.Message("Scene {0} unloaded in {1} msec", _scenes[oldScene], (DateTime.Now - oldStart).TotalMilliseconds);
                NotifySceneUnloaded(oldScene);
            }

            _previousScene = oldScene;

            var newStart = DateTime.Now;
            yield return SceneManager.LoadSceneAsync(index, LoadSceneMode.Additive);

            // Milliseconds go to the log and seconds to SceneLoaded; for example, a 1500 ms load
            // logs 1500 and passes 1.5.
            var timeDifferenceMsec = (float)(DateTime.Now - newStart).TotalMilliseconds;
            var timeDifferenceSec = (float)(DateTime.Now - newStart).TotalSeconds;

            Log.Message("Scene {0} loaded in {1} msec", _scenes[index], timeDifferenceMsec);
            NotifySceneLoaded(index, _scenes[index], timeDifferenceSec);

            yield return new WaitForSeconds(0.25f);

            _app.LoadingScreen.Hide();

            yield return new WaitForSeconds(0.25f);

            if (loaded != null)
            {
                // Exceptions from the callback are logged rather than thrown, so the final
                // completion message is still written.
                try
                {
                    loaded.Invoke();
                }
                catch (Exception e)
                {
                    Log.Error(e, "LoadSceneCoroutine: loaded callback");
                }
            }
            Log.Message("Loading scene {0} completed", _scenes[index]);
        }
        public event Action<int, string, float> SceneLoaded;
        private void NotifySceneLoaded(int scene, string name, float loadingTime)
        {
            var handler = SceneLoaded;
            if (handler != null)
                handler(scene, name, loadingTime);
        }
        public event Action<int> SceneUnloaded;
        private void NotifySceneUnloaded(int scene)
        {
            var handler = SceneUnloaded;
            if (handler != null)
                handler(scene);
        }
    }
}
