// Stand-in for Unity engine's SceneManager (UnityEngine.SceneManagement): the list of loaded scene build indices; scenes
// are not written, so loading one creates only what StandIn.SetSceneContent gives for it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Additive = 1,
    }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        // The boot scene 0 is always loaded.
        static readonly List<int> loaded = new List<int> { 0 };
        static readonly Dictionary<int, Action> contents = new Dictionary<int, Action>();

        public static int sceneCount => loaded.Count;

        public static Scene GetSceneAt(int index) => new Scene { buildIndex = loaded[index] };

        // Done on the next frame: the scene is added and its content built.
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            Engine.NextFrame(() =>
            {
                loaded.Add(sceneBuildIndex);
                if (contents.TryGetValue(sceneBuildIndex, out Action build))
                {
                    Build(sceneBuildIndex, build);
                }
                operation.MarkDone();
            });
            return operation;
        }

        // Done on the next frame: the scene's objects are destroyed. Null for a scene not loaded (or the boot scene).
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            if (sceneBuildIndex == 0 || !loaded.Contains(sceneBuildIndex))
            {
                return null;
            }
            var operation = new AsyncOperation();
            Engine.NextFrame(() =>
            {
                loaded.Remove(sceneBuildIndex);
                foreach (GameObject go in Engine.LiveObjects().Where(g => g.transform.parent == null && g.sceneIndex == sceneBuildIndex))
                {
                    Engine.DestroyNow(go);
                }
                operation.MarkDone();
            });
            return operation;
        }

        static void Build(int sceneBuildIndex, Action build)
        {
            Engine.BeginCreation();
            int previous = Engine.CurrentScene;
            Engine.CurrentScene = sceneBuildIndex;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Engine.CurrentScene = previous;
                Engine.EndCreation();
            }
        }

        internal static void SetContent(int buildIndex, Action build) => contents[buildIndex] = build;

        internal static void Reset()
        {
            loaded.Clear();
            loaded.Add(0);
            contents.Clear();
        }
    }
}
