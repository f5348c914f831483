/*
 * Sets the attached Text to the localized level label. In Campaign that is the current-level
 * template filled with the level number, or with the demo level's name in demo mode; in Survival
 * it is a fixed label. The label is set on start and again whenever the language setting changes
 * while the object is enabled.
 */
namespace Assets.Scripts.Scenes.Level
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityFramework;

    public class LevelText : ApplicationScript<GameApplication, GameManager>
    {
        private Text _text;

        private void OnEnable()
        {
            GameManager.Settings.LanguageChanged += Localize;
        }

        private void OnDisable()
        {
            GameManager.Settings.LanguageChanged -= Localize;
        }

        private void Awake()
        {
            // Cached once; Localize expects the object to have a Text component.
            _text = GetComponent<Text>();
        }

        private void Start()
        {
            Localize();
        }

        private void Localize()
        {
            switch (GameManager.GameMode)
            {
                case GameMode.Campaign:
                    string template = Localization.Translate(GameManager.Settings.Language, ResourceStrings.CurrentLevel);
                    string level = GameManager.Progress.DemoMode ? Specification.DemoLevel.GetLevelName() : GameManager.CurrentLevel.Level.ToString();
                    _text.text = string.Format(template, level);
                    break;
            case GameMode.Survival:
                _text.text = Localization.Translate(GameManager.Settings.Language, ResourceStrings.SurvivalLevel);
                break;
            default:
                throw new ArgumentOutOfRangeException("GameMode");
            }
        }
    }
}
