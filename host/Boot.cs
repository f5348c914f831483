/*
 * Builds the game's one root object in code: an inactive GameObject with a camera and two canvases
 * as children, a GameApplication component wired to them, and four service components beside it.
 * The root is switched on only at the end, so each component's Awake and OnEnable run after its
 * fields are set.
 */
using Assets.Scripts;
using Assets.Scripts.Helpers;
using UnityEngine;

namespace SeaBattle.Host
{
    /// <summary>
    /// The boot scene: its one object, GameApplication with its camera and canvases and the
    /// services that live beside it for the whole run.
    /// </summary>
    public static class Boot
    {
        public static GameApplication Start()
        {
            var root = new GameObject("GameApplication");
            root.SetActive(false);

            var camera = Child(root, "Main Camera").AddComponent<Camera>();
            var canvas = Child(root, "Canvas").AddComponent<Canvas>();
            var controlsCanvas = Child(root, "ControlsCanvas").AddComponent<Canvas>();

            var application = root.AddComponent<GameApplication>();
            application.Camera = camera;
            application.Canvas = canvas;
            application.ControlsCanvas = controlsCanvas;
            root.AddComponent<FileStorageChecker>();
            root.AddComponent<CountryDetector>();
            root.AddComponent<NewVersionDetector>();
            root.AddComponent<IssueFeedbackManager>();

            root.SetActive(true);
            return application;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            // Passing false keeps the child's local position, rotation and scale instead of
            // adjusting them to keep its world placement.
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
