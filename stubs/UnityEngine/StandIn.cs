// Stand-in for Unity engine's player: the frame driver and the settings that the host and the tests use
// (the stand-in's own API, not Unity's).
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        // Set by Application.Quit.
        public static bool QuitRequested { get; set; }

        // The last address given to Application.OpenURL.
        public static string LastOpenedUrl { get; internal set; }

        // Application.version; null: the game assembly's [AssemblyMetadata("UnityEngine.Application.version", ...)].
        public static string Version { get; set; }

        // One frame: Time advanced; work due this frame (scene loads); Start; if time moves, FixedUpdate then the
        // Rigidbody2D step; Update; coroutines; WaitForEndOfFrame coroutines; pending Destroy; mouse edges cleared.
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Engine.RunFrame(deltaTime);
        }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.RunFrame(deltaTime);
            }
        }

        // Frames until that much unscaled time passed.
        public static void RunSeconds(float seconds, float deltaTime = 1f / 60f)
        {
            for (double passed = 0; passed < seconds - 1e-6; passed += deltaTime)
            {
                Engine.RunFrame(deltaTime);
            }
        }

        public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);

        public static void SetMouse(Vector3 position, bool down) => Input.SetMouse(position, down);

        public static void SetAcceleration(Vector3 value) => Input.SetAcceleration(value);

        // When SceneManager finishes loading that scene, build runs; the root objects it creates belong to the scene
        // and come alive (Awake, OnEnable) once it returns.
        public static void SetSceneContent(int buildIndex, Action build) => SceneManager.SetContent(buildIndex, build);

        // A scene object as the scene file gives it: blank placeholders for the unset references of the component, as
        // prefab files get them.
        public static void FillPlaceholders(Component component)
        {
            PrefabReader.FillPlaceholders(component, null, 1);
            Engine.Bring(component.gameObject);
        }

        public static void SendApplicationFocus(bool focus) => Engine.CallAll("OnApplicationFocus", focus);

        public static void SendApplicationPause(bool pause) => Engine.CallAll("OnApplicationPause", pause);

        public static void SeedRandom(int seed) => Random.Seed(seed);

        // Back to a fresh start: every live object destroyed, only the boot scene 0, time 0 and timeScale 1, input,
        // quit request, log handlers, Resources cache, scene contents and Version cleared, PlayerPrefs re-read.
        public static void Reset()
        {
            Engine.Reset();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            QuitRequested = false;
            LastOpenedUrl = null;
            Version = null;
            Application.ClearLogHandlers();
            Resources.ClearCache();
            PlayerPrefs.Reload();
        }
    }
}
