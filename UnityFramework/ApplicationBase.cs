/*
 * Acts as the single bootstrap component of the app. The first instance to wake becomes the static
 * InstanceInternal that ApplicationScript components read. It owns the scene navigator, the game
 * manager and the UI services that subclasses supply: loading screen, splash, message box,
 * settings dialog and log viewer. Awake runs startup in a fixed order: it routes Log output to the
 * log viewer, hooks Unity's log stream, calls the Setup, Load and Loaded hooks, and times the
 * whole run. After that, each fixed step polls internet connectivity and turns the Escape key into
 * one Back notification per press.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityFramework.API;
using UnityFramework.ApplicationServices;
using UnityFramework.Helpers;

namespace UnityFramework
{
    public abstract class ApplicationBase : MonoBehaviour
    {
        public static BuildType Mode;
        /// <summary>
        /// True while Escape was held at the previous fixed step, so FixedUpdate reports Back only
        /// on the step where the key goes down.
        /// </summary>
        private bool _backButtonPressed;
        public static ApplicationBase InstanceInternal { get; private set; }
        public GameManagerBase GameManager { get; protected set; }
        private IAppServicesScenes _scenes;
        public abstract ILoadingScreen LoadingScreen { get; }
        public abstract ISplashScreen SplashScreen { get; }
        public abstract IMessageBox MessageBox { get; }
        public abstract ISettingsDialog SettingsDialog { get; }
        public abstract IAppServicesLogViewer LogViewer { get; }
        public IAppServicesScenes Scenes
        {
            // Created on first access and then reused, so Awake's touch of Scenes builds the
            // navigator before any hook runs.
            get { return _scenes ?? (_scenes = new AppServicesScenes(this)); }
        }
        public IPrefabFactory CreatePrefabFactory(string resourceName)
        {
            // The factory creates objects through this class's Instantiate(string) and disposes of
            // them with Object.Destroy, and it is warmed up before being returned.
            var factory = new PrefabFactory(
                resourceName,
                Instantiate,
                UnityEngine.Object.Destroy);
            factory.WarmUp();
            return factory;
        }
        public GameObject Instantiate(string resourceName)
        {
            return UnityEngine.Object.Instantiate(Resources.Load(resourceName)) as GameObject;
        }
        protected virtual void Setup() { }
        protected virtual void Load() {
            // Adds the framework's EventSystem prefab only when the scene has none, so UI input
            // works without a duplicate; overrides should call this base method to keep that.
            var eventSystem = UnityEngine.Object.FindObjectsOfType<EventSystem>().FirstOrDefault();
            if (eventSystem == null)
            {
                UnityEngine.Object.Instantiate(Resources.Load("AppServices/Prefabs/EventSystem"));
            }
        }
        protected virtual void Loaded() { }
        protected virtual void ButtonPressed(SystemButton button) { }
        protected virtual void OnError(string error, string stackTrace) { }
        #region Unity Lifecycle
        private void Awake()
        {
            // Any ApplicationBase that wakes after the first returns here and takes no part in
            // startup.
            if (InstanceInternal != null)
            {
                return;
            }
            InstanceInternal = this;
            Log.Message("Application loading ...");
            var start = DateTime.Now;
            WarmUp(LoadingScreen);
            WarmUp(Scenes);
            if (LogViewer != null)
            {
                // Set before Setup runs, so Setup's own messages already reach the viewer.
                Log.SetAppenders(new IAppServicesLogAppender[] { LogViewer });
            }
            Application.logMessageReceived += OnLogMessageReceived;
            SetupInternal();
            WarmUp(SettingsDialog);
            WarmUp(MessageBox);
            WarmUp(LogViewer);
            WarmUp(SplashScreen);
            LoadInternal();
            LoadedInternal();
            Log.Message("Application loading completed in {0} msec", (DateTime.Now - start).TotalMilliseconds);
        }
        private void FixedUpdate()
        {
            InternetConnectionChecker.Check();
            // Example: Escape held across three fixed steps gives one Back call, on the first
            // step; releasing the key clears the flag so the next press fires again.
            if (Input.GetKey(KeyCode.Escape))
            {
                if (!_backButtonPressed)
                {
                    ButtonPressed(SystemButton.Back);
                }
                _backButtonPressed = true;
            }
            else
            {
                _backButtonPressed = false;
            }
        }
        #endregion
        private void SetupInternal()
        {
            Log.Message("Application setup ...");
            var start = DateTime.Now;
            Setup();
            Log.Message("Application setup completed in {0} msec", (DateTime.Now - start).TotalMilliseconds);
        }
        private void LoadInternal()
        {
            Load();
        }
        private void LoadedInternal()
        {
            Loaded();
        }
        private void WarmUp(object obj)
        {
            if (obj == null)
                return;
        }
        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Exceptions are swallowed because this runs inside Unity's log callback; only Error
            // and Exception entries reach OnError, and warnings and plain messages are ignored.
            try
            {
                switch (type)
                {
                    case LogType.Error:
                    case LogType.Exception:
                        OnError(condition, stackTrace);
                        Log.Error(condition);
                        break;
                }
            }
            catch
            {
            }
        }
    }
}
