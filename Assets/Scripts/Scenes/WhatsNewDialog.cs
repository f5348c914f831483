/*
 * Shows a sliding dialog that lists localized change notes between the version the player first
 * ran and the current version. Show builds one text entry per note from a prefab, then activates
 * the viewer and slides the dialog in. Close slides it out and deactivates the viewer only once
 * the hide animation finishes. Start hides the viewer, and IsVisible reads its active state.
 */
using System.Linq;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework.API;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes
{
    public class WhatsNewDialog : UnityFramework.ApplicationScript<GameApplication, GameManager>
    {
        private bool _whatsNewShown;

        public GameObject Viewer;
        public SlideController Dialog;
        public Text Title;
        public RectTransform Content;

        public bool IsVisible
        {
            get { return Viewer.activeSelf; }
        }

        public void OnScreenOverlayClick()
        {
            Close();
        }

        public void OnCloseButtonClick()
        {
            Application.SoundManager.Play(Sound.ButtonClick);
            Close();
        }

        public void Show()
        {
            // The flag is set before the history check, so a second Show on this instance does
            // nothing even when the first one found no notes.
            if (_whatsNewShown)
                return;
            _whatsNewShown = true;

            var history = VersionHistory.GetHistory(
                Application.Analytics.FirstVersionRunFrom, Application.Analytics.CurrentVersion);
            if (history.Any())
                DisplayHistory(history);
            else
                return; // Skip empty history

            Localize();
            Viewer.SetActive(true);
            Dialog.Show();
            Application.SoundManager.Play(Sound.DialogSwishIn);
        }

        public void Close()
        {
            Dialog.Hide(() => Viewer.SetActive(false));
            Application.SoundManager.Play(Sound.DialogSwishOut);
        }

        private void Start()
        {
            Viewer.SetActive(false);
        }

        private void Localize()
        {
            var language = GameManager.Settings.Language;
            UnityFramework.Localization.Localize(language, ResourceStrings.WhatsNew, Title);
        }

        private void DisplayHistory(ResourceString[] history)
        {
            // Content height is 50 per entry with a minimum of 300: four entries give 300 and ten
            // give 500.
            Content.sizeDelta = new Vector2(0, Mathf.Max(history.Length * 50f, 300f));

            var language = GameManager.Settings.Language;
            for (int i = 0; i < history.Length; i++)
            {
                var entryObj = (GameObject) Instantiate(Resources.Load("Prefabs/HistoryEntry"));
                var entry = entryObj.GetComponent<Text>();
                entry.text = " - " + UnityFramework.Localization.Translate(language, history[i]);
                var entryTransform = entryObj.GetComponent<RectTransform>();
                // Entries stack downward 50 apart from an offset of 20 (y = -20, -70, -120 and so
                // on), and SetParent with false keeps this local position.
                entryTransform.localPosition = new Vector2(0, i*-50 - 20);
                entryObj.transform.SetParent(Content, false);
            }
        }
    }
}
