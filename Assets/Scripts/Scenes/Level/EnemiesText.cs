/*
 * Shows the destroyed-submarine counter in a UI Text, using a localized format string chosen by
 * game mode. Localize caches that format at Start, and again on every LanguageChanged event while
 * the component is enabled. Set then fills in the count, and in Campaign mode the maximum as well.
 * Set must therefore run after Start, because _format stays unset until Localize runs.
 */
using System;
using UnityEngine.UI;
using UnityFramework;

namespace Assets.Scripts.Scenes.Level
{
    public class EnemiesText : ApplicationScript<GameApplication, GameManager>
    {
        private string _format;

        public Text Text;

        public void Set(int value, int max)
        {
            switch (GameManager.GameMode)
            {
                case GameMode.Campaign:
                    // The Campaign format receives {0} as the count and {1} as the maximum.
                    Text.text = string.Format(_format, value, max);
                    break;

                case GameMode.Survival:
                    // Only {0} is supplied here, so the Survival format must not reference {1}, or
                    // string.Format throws a FormatException.
                    Text.text = string.Format(_format, value);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("GameMode");
            }
        }

        #region MonoBehaviour

        private void OnEnable()
        {
            GameManager.Settings.LanguageChanged += Localize;
        }

        private void OnDisable()
        {
            GameManager.Settings.LanguageChanged -= Localize;
        }

        private void Start()
        {
            Localize();
        }

        #endregion

        #region Private methods

        private void Localize()
        {
            // Any game mode other than Campaign or Survival throws, both here and in Set.
            switch (GameManager.GameMode)
            {
                case GameMode.Campaign:
                    _format = Localization.Translate(GameManager.Settings.Language, ResourceStrings.DestroyedSubmarines);
                    break;

                case GameMode.Survival:
                    _format = Localization.Translate(GameManager.Settings.Language, ResourceStrings.DestroyedSubmarinesSurvival);
                    break;

                default:
                    throw new ArgumentOutOfRangeException("GameMode");
            }
        }

        #endregion
    }
}
