/*
 * Pause menu that freezes the game while it is open. Show localizes the labels, chooses which
 * buttons appear, activates the viewer and sets Time.timeScale to 0 in the slide-in callback.
 * Every close path sets timeScale back to 1, slides the dialog out and turns the viewer off in the
 * hide callback. After that it restarts the level, returns to the level list, or completes the
 * level from the development-only button.
 */
using System;
using Assets.Scripts.UI;
using UnityFramework;
using UnityFramework.Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes
{
    [ApplicationPrefab(typeof(GameApplication))]
    public class PauseDialog : ApplicationScript<GameApplication, GameManager>
    {
        public GameObject Viewer;

        public SlideController Dialog;

        public Text Title;

        public Button ButtonRestart;

        public Button ButtonExit;

        public Button ButtonContinue;

        public Button ButtonComplete;

        #region Public properties

        /// <summary>
        /// True while the viewer is active; Start deactivates it and only Show activates it.
        /// </summary>
        public bool IsVisible
        {
            get { return Viewer.activeSelf; }
        }

        #endregion

        #region Public methods

        public void Show()
        {
            Localize();

            // Restart and Exit are hidden in demo mode, and the complete button appears only in
            // development builds.
            ButtonRestart.gameObject.SetActive(!GameManager.Progress.DemoMode);
            ButtonExit.gameObject.SetActive(!GameManager.Progress.DemoMode);
            ButtonComplete.gameObject.SetActive(ApplicationBase.Mode == BuildType.Development);

            Viewer.SetActive(true);

            // Time is stopped inside the Show callback rather than immediately.
            Dialog.Show(() =>
            {
                Time.timeScale = 0;
            });

            Application.SoundManager.Play(Sound.DialogSwishIn);
        }

        public void Close()
        {
            Close(PauseDialogButton.Close);
        }

        public void OnScreenOverlayClick()
        {
            
        }

        public void OnButtonClick(int id)
        {
            Application.SoundManager.Play(Sound.ButtonClick);

            // Id 10 is handled before the enum mapping. It completes the current level: as a demo
            // completion in demo mode, otherwise with 3 of 3 stars and zero scores.
            if (id == 10)
            {
                Time.timeScale = 1;
                Dialog.Hide(() =>
                {
                    Viewer.SetActive(false);

                    if (GameManager.Progress.DemoMode)
                    {
                        GameManager.CompleteDemoLevel(true);
                    }
                    else
                    {
                        GameManager.CompleteLevel(LevelProgressAction.Completed, new LevelProgressData { EarnedStars = 3, LevelStars = 3, LevelScore = new SecureNumber(0), EarnedScore = new SecureNumber(0) });
                    }
                });
                
                return;
            }

            // Ids not defined in PauseDialogButton fall back to a plain close.
            var button = Enum.IsDefined(typeof (PauseDialogButton), id) ? (PauseDialogButton)id : PauseDialogButton.Close;

            Close(button);
        }

        #endregion

        #region Unity events

        private void Start()
        {
            Viewer.SetActive(false);
        }

        #endregion

        #region Private methods

        private void Localize()
        {
            var language = GameManager.Settings.Language;

            Localization.Localize(language, ResourceStrings.Pause, Title);
            Localization.Localize(language, ResourceStrings.Restart, ButtonRestart);
            Localization.Localize(language, ResourceStrings.Exit, ButtonExit);
            Localization.Localize(language, ResourceStrings.Continue, ButtonContinue);
        }

        private void Close(PauseDialogButton button)
        {
            // Time runs again before the hide starts, and any restart or exit happens only in the
            // hide callback, after the viewer is off.
            Time.timeScale = 1;

            Dialog.Hide(() =>
            {
                Viewer.SetActive(false);
                if (button == PauseDialogButton.Restart)
                {
                    GameManager.ReloadLevel();
                }
                if (button == PauseDialogButton.Exit)
                {
                    // Exit stops the level music and plays the intro music once the level list
                    // scene has loaded.
                    Application.SoundManager.Stop(Music.Level);
                    Application.Scenes.LoadAdditive(Assets.Scripts.Scene.Levels, () =>
                    {
                        Application.SoundManager.Play(Music.Intro);
                    });
                }
            });

            Application.SoundManager.Play(Sound.DialogSwishOut);
        }

        #endregion
    }
}
