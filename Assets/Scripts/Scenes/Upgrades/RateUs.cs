/*
 * Decides whether to ask the player to rate the game, and handles the answers. It only asks when
 * the upgrades screen is entered after a completed level and the internet is available.
 * Progress.RateUsLevel holds the level at which the next prompt is due. Each answer pushes that
 * level forward or sets it to int.MaxValue, which stops further prompts because no current level
 * reaches it. Liking the game leads to a store-rating prompt, disliking it leads to an optional
 * feedback text box, and Progress is saved on every path.
 */
using System;
using Assets.Scripts.AppServices;
using UnityEngine;
using UnityFramework.Helpers;
using MessageBoxButton = UnityFramework.API.MessageBoxButton;
using ResourceString = UnityFramework.API.ResourceString;

namespace Assets.Scripts.Scenes.Upgrades
{
    public class RateUs : UnityFramework.ApplicationScript<GameApplication, GameManager>
    {
        private void Start()
        {
            if (!InternetConnectionChecker.IsAvailable)
                return;

            if (Application.Scenes.GetPreviousScene() != Scene.Level)
                return;

            // Only a level that ended as Completed triggers the prompt; a null or any other
            // outcome exits.
            var lastLevelProgressAction = GameManager.LastLevelProgressAction;
            if (lastLevelProgressAction == null || lastLevelProgressAction != LevelProgressAction.Completed)
                return;

            // Post-load fixes.
            var progressCurrentLevel = GameManager.Progress.CurrentLevel;
            // A zero RateUsLevel is treated as unset and initialised to Constants.RateUsLevel;
            // with current level 0, the method saves and exits without prompting.
            if ((progressCurrentLevel == 0) || (GameManager.Progress.RateUsLevel == 0))
            {
                GameManager.Progress.RateUsLevel = Constants.RateUsLevel;
                GameManager.Progress.Save();

                if (progressCurrentLevel == 0)
                    return;
            }

            // Example: if RateUsLevel is 10, the prompt first appears once the current level
            // reaches 10.
            if (progressCurrentLevel < GameManager.Progress.RateUsLevel)
                return;

            // Ask use.
            var language = GameManager.Settings.Language;
            var message = UnityFramework.Localization.Translate(language, ResourceStrings.RateUsDoYouLikeThisGameMessage);
            // Button kinds map to labels by position: Yes is the liking answer, Ok is "not really"
            // and No is "don't know". That is why the handler treats Ok as the negative answer.
            Application.MessageBox.Show(string.Empty, message,
                UnityFramework.API.MessageBoxIcon.Question,
                new[] { MessageBoxButton.Yes, MessageBoxButton.Ok, MessageBoxButton.No },
                new[] { ResourceStrings.RateUsButtonYes, ResourceStrings.RateUsButtonNotReally, ResourceStrings.RateUsButtonDontKnow },
                false, true,
                HandleRateUsDialogResponse);

            Application.Analytics.SendRateUsShown();
        }

        /// <summary>
        /// The final Save runs as soon as this first answer is handled, before any follow-up dialog
        /// is answered, so the store-rating callback saves again on its own.
        /// </summary>
        private void HandleRateUsDialogResponse(MessageBoxButton response)
        {
            var language = GameManager.Settings.Language;
            var currentLevel = GameManager.Progress.CurrentLevel;
            switch (response)
            {
                // Liking the game leaves RateUsLevel unchanged here; the store prompt's answer
                // sets it.
                case MessageBoxButton.Yes:
                {
                    Application.Analytics.SendRateUsAction("Yes");
                    var message = UnityFramework.Localization.Translate(language, ResourceStrings.RateUsOnPlayMarketMessage);
                    Application.MessageBox.Show(string.Empty, message,
                        UnityFramework.API.MessageBoxIcon.Question,
                        new[] {MessageBoxButton.Yes, MessageBoxButton.No, MessageBoxButton.Ok},
                        new[] {ResourceStrings.Yes, ResourceStrings.No, ResourceStrings.RateUsButtonLater},
                        false, true, button =>
                        {
                            switch (button)
                            {
                                case MessageBoxButton.Yes:
                                    // Rating and declining to rate both stop future prompts.
                                    GameManager.Progress.RateUsLevel = int.MaxValue;
                                    Application.Analytics.SendRateUsAction("RateOnPlayMarket-Yes");
                                    UnityEngine.Application.OpenURL("market://details?id=com.teltanor.seabattle.game");
                                    break;

                                case MessageBoxButton.No:
                                    GameManager.Progress.RateUsLevel = int.MaxValue;
                                    Application.Analytics.SendRateUsAction("RateOnPlayMarket-No");
                                    break;

                                case MessageBoxButton.Cancel:
                                case MessageBoxButton.Ok:
                                    // "Later", or dismissing with Cancel, waits twice the usual
                                    // gap: with a gap of 5 at level 12, the next prompt is due at
                                    // level 22.
                                    GameManager.Progress.RateUsLevel = currentLevel + Constants.RateUsLevel*2;
                                    Application.Analytics.SendRateUsAction("RateOnPlayMarket-Later");
                                    break;
                            }
                            GameManager.Progress.Save();
                        });
                    break;
                }

                case MessageBoxButton.Ok:
                {
                    Application.Analytics.SendRateUsAction("NotReally");

                    // Set before the feedback dialog opens, so the outer Save stores it however
                    // that dialog is answered.
                    GameManager.Progress.RateUsLevel = int.MaxValue;
                    var message = UnityFramework.Localization.Translate(language, ResourceStrings.RateUsFeedbackMessage);
                    Application.MessageBox.Show(string.Empty, message,
                        UnityFramework.API.MessageBoxIcon.Question,
                        UnityFramework.API.MessageBoxButtons.YesNo,
                        button =>
                        {
                            switch (button)
                            {
                                case MessageBoxButton.Yes:
                                    Application.Analytics.SendRateUsAction("SendFeedback-Yes");
                                    Application.TextInputDialog.Show(string.Empty, string.Empty, (btn, feedback) =>
                                        {
                                            // Feedback is sent only when the text input is
                                            // confirmed with Ok.
                                            if (btn == MessageBoxButton.Ok)
                                            {
                                                Application.Analytics.SendFeedback(feedback);
                                            }
                                        }
                                    );
                                    break;

                                case MessageBoxButton.No:
                                    Application.Analytics.SendRateUsAction("SendFeedback-No");
                                    break;
                            }
                        });
                    break;
                }

                // "Don't know", like any other response below, postpones by one gap: at level 12
                // with a gap of 5, the next prompt comes at level 17.
                case MessageBoxButton.No:
                    Application.Analytics.SendRateUsAction("DontKnow");
                    GameManager.Progress.RateUsLevel = currentLevel + Constants.RateUsLevel;
                    break;

                default:
                    Application.Analytics.SendRateUsAction("Cancelled");
                    GameManager.Progress.RateUsLevel = currentLevel + Constants.RateUsLevel;
                    break;
            }

            // Save changes.
            GameManager.Progress.Save();
        }
    }
}
