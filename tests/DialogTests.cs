/*
 * Drives the settings dialog, code entry, the what's-new list, the message box, the text input
 * dialog and the beta test invitation by sending handler messages through Click. Each test then
 * checks the dialogs' fields, the saved files, the opened address and the analytics hits. Dialogs
 * are found by their "(Clone)" names and reached through App's dialog properties, cast to their
 * concrete types. Saved state is checked by loading fresh GameSettings or GameProgress objects
 * from the data folder, which shows what a later run would read.
 */
using System;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.AppServices;
using Assets.Scripts.Scenes;
using UnityEngine;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Utilities;
using Xunit;

namespace SeaBattle.Tests
{
    /// <summary>
    /// Dialogs and settings (J12-J16).
    /// </summary>
    public class DialogTests : GameTest
    {
        /// <summary>
        /// Names that Click looks up with GameObject.Find; the dialogs exist as copies carrying the
        /// "(Clone)" suffix.
        /// </summary>
        private const string SettingsDialogName = "SettingsDialog(Clone)";
        private const string MessageBoxName = "MessageBox(Clone)";
        private const string TextInputDialogName = "TextInputDialog(Clone)";

        /// <summary>
        /// Cast to the concrete type to reach its buttons, texts and icons.
        /// </summary>
        private MessageBox Box { get { return (MessageBox)App.MessageBox; } }

        private SettingsDialog Dialog { get { return (SettingsDialog)App.SettingsDialog; } }

        // J12: the settings button opens the dialog; its choices are saved and reach the sound; Cancel drops them.
        [Fact]
        public void SettingsAreChosenSavedAndHeard()
        {
            StartGameWithSettingsButton();
            // Set by hand so the dialog shows its new-version button without any download.
            App.NewVersionAvailable = true;
            var intro = App.AudioSources.Get(Music.Intro);
            Assert.True(intro.isPlaying);

            Click("SettingsButton", "OnClick");
            Assert.True(Dialog.IsVisible);
            Assert.True(Dialog.ButtonNewVersion.gameObject.activeSelf);
            // Each click passes the chosen enum value as the handler's argument.
            Click(SettingsDialogName, "OnLanguageClick", (int)Language.Russian);
            Click(SettingsDialogName, "OnMusicClick");
            Click(SettingsDialogName, "OnSoundClick");
            Click(SettingsDialogName, "OnTimeOfDayClick", (int)TimeOfDaySettings.Random);
            Click(SettingsDialogName, "OnGraphicsQualityClick", (int)GraphicsQuality.Low);
            Click(SettingsDialogName, "OnControlModeClick", (int)ControlMode.Acceleration);
            Assert.True(Dialog.LanguageMarks[(int)Language.Russian].activeSelf);
            Assert.True(Dialog.MusicOff.activeSelf);
            // The Save button already reads in Russian before saving, so the dialog applies the
            // language as soon as it is chosen.
            Assert.Equal(ResourceStrings.Ok.Russian, Dialog.ButtonSave.GetComponentInChildren<UnityEngine.UI.Text>().text);
            Click(SettingsDialogName, "OnClick", (int)SettingsDialogButton.Save);
            StandIn.RunSeconds(2f);

            Assert.False(Dialog.IsVisible);
            Assert.False(intro.isPlaying);
            // A fresh GameSettings loaded from disk shows the choices were written, not only held
            // in memory.
            var saved = new GameSettings();
            Assert.True(saved.Load());
            Assert.Equal(Language.Russian, saved.Language);
            Assert.False(saved.Music);
            Assert.False(saved.Sound);
            Assert.Equal(TimeOfDaySettings.Random, saved.TimeOfDay);
            Assert.Equal(GraphicsQuality.Low, saved.GraphicsQuality);
            Assert.Equal(ControlMode.Acceleration, saved.ControlMode);

            Click("SettingsButton", "OnClick");
            // Music is switched back on, then Cancel must leave Game.Settings and the playing
            // state as they were saved.
            Click(SettingsDialogName, "OnMusicClick");
            Click(SettingsDialogName, "OnClick", (int)SettingsDialogButton.Cancel);
            Assert.False(Game.Settings.Music);
            Assert.False(intro.isPlaying);
        }

        // J12: an issue is reported by e-mail with the version, the user id and the log.
        [Fact]
        public void ReportIssueOpensTheEmail()
        {
            StartGameWithSettingsButton();

            Click("SettingsButton", "OnClick");
            Click(SettingsDialogName, "OnClick", (int)SettingsDialogButton.ReportIssue);

            // Unescaped so its text can be compared; it must carry the version, the user id and a
            // line from the game's log.
            var url = Uri.UnescapeDataString(StandIn.LastOpenedUrl);
            Assert.StartsWith("mailto:", url);
            Assert.Contains("Version: " + App.Analytics.CurrentVersion, url);
            Assert.Contains(App.Analytics.GetUserId(), url);
            Assert.Contains("[MSG] Application loading ...", url);
        }

        // J12: a code for this user restores levels, stars, parts and weapons once, then asks for a restart.
        [Fact]
        public void CodeRestoresProgressOnce()
        {
            StartGameWithSettingsButton();
            // The code's plain text is an id, this user's id in lower case, 20, 30 and two more
            // fields. The checks below expect level 20 to become current, and 30 stars added to
            // three stars for each of the 20 levels: 20 * 3 + 30 = 90.
            var code = Encryption.Encrypt("code-1;" + App.Analytics.GetUserId().ToLower() + ";20;30;1;1", "CODE_ENCRYPTION_KEY_PLACEHOLDER");

            EnterCode(code);

            Assert.True(Box.IsVisible);
            Assert.True(Box.IconInfo.gameObject.activeSelf);
            // Confirming sets the quit request, so the restored progress is read on the next run.
            Click(MessageBoxName, "OnButtonClick", (int)MessageBoxButton.Ok);
            Assert.True(StandIn.QuitRequested);
            // Loaded fresh from disk, as the next run would read it.
            var saved = new GameProgress();
            Assert.True(saved.Load());
            Assert.Equal(20, saved.CurrentLevel);
            Assert.Equal(20 * 3 + 30, saved.Stars);
            Assert.True(saved.IsPartAvailabilityForced(UpgradePartTypeId.Magnet));
            Assert.True(saved.IsExtraWeaponAvailabilityForced(ExtraWeaponId.TimeWarp));

            // Entering the same code a second time shows the already-used message in English.
            EnterCode(code);
            Assert.Equal(Localization.Translate(Language.English, ResourceStrings.CodeAlreadyUsed), Box.Message.text);
        }

        // J12: a code that does not decrypt, or made for another user, is refused.
        [Fact]
        public void WrongCodeIsRefused()
        {
            StartGameWithSettingsButton();
            var stars = Game.Progress.Stars;

            // Text that does not decrypt gives the error icon and IncorrectCode formatted with 0.
            EnterCode("not a code");
            Assert.True(Box.IconError.gameObject.activeSelf);
            Assert.Equal(Localization.Translate(Language.English, ResourceStrings.IncorrectCode, 0), Box.Message.text);
            Click(MessageBoxName, "OnButtonClick", (int)MessageBoxButton.Ok);

            // This one decrypts but names another user and has fewer fields; its message is
            // formatted with 2, and neither the stars nor the quit request change.
            EnterCode(Encryption.Encrypt("code-2;00000000-00000000;0;30", "CODE_ENCRYPTION_KEY_PLACEHOLDER"));
            Assert.Equal(Localization.Translate(Language.English, ResourceStrings.IncorrectCode, 2), Box.Message.text);
            Assert.Equal(stars, Game.Progress.Stars);
            Assert.False(StandIn.QuitRequested);
        }

        // J13: the first run of a new version lists what came since the version played before; a first install does not.
        [Fact]
        public void WhatsNewListsTheVersionsSinceTheLastRun()
        {
            // Version 1.10 on the first run. RestartGame resets Version to null, so the second run
            // takes the version from the game assembly, which the list below expects to be 1.14.
            StandIn.Version = "1.10";
            // ShowWhatsNew is placed in scene 3 before that scene loads; nothing is shown on this
            // first install.
            StandIn.SetSceneContent(3, () => new GameObject("ShowWhatsNew").AddComponent<Assets.Scripts.Scenes.Levels.ShowWhatsNew>());
            StartGame();
            StandIn.RunSeconds(0.5f);
            LoadScene(3);
            Assert.False(App.WhatsNewDialog.IsVisible);

            RestartGame();
            // StandIn.Reset clears scene contents, so the scene 3 content has to be set again
            // after the restart.
            StandIn.SetSceneContent(3, () => new GameObject("ShowWhatsNew").AddComponent<Assets.Scripts.Scenes.Levels.ShowWhatsNew>());
            StandIn.RunSeconds(0.5f);
            LoadScene(3);

            Assert.True(App.WhatsNewDialog.IsVisible);
            // Each child of Content holds one Text; the texts are compared in order with the
            // history entries.
            var entries = App.WhatsNewDialog.Content.Cast<Transform>().Select(t => t.GetComponent<UnityEngine.UI.Text>().text).ToArray();
            // Every history entry from 1.10 to 1.14 appears as " - " followed by its English text;
            // four entries are expected.
            var expected = VersionHistory.GetHistory(new Version(1, 10), new Version(1, 14)).Select(e => " - " + e.English).ToArray();
            Assert.Equal(4, expected.Length);
            Assert.Equal(expected, entries);
        }

        // J14: title, text, icon and buttons; the clicked button reaches the callback; the overlay cancels only when cancellable.
        [Fact]
        public void MessageBoxAnswersItsCallback()
        {
            StartGame();
            var answers = new System.Collections.Generic.List<MessageBoxButton>();

            // A question with Yes and No buttons; the callback appends each answer to answers.
            App.MessageBox.Show("Title", "Text", MessageBoxIcon.Question, MessageBoxButtons.YesNo, answers.Add);
            StandIn.RunSeconds(1f);
            Assert.Equal("Title", Box.Title.text);
            Assert.Equal("Text", Box.Message.text);
            Assert.True(Box.IconQuestion.gameObject.activeSelf);
            Assert.False(Box.IconInfo.gameObject.activeSelf);
            Assert.True(Box.ButtonYes.gameObject.activeSelf);
            Assert.True(Box.ButtonNo.gameObject.activeSelf);
            Assert.False(Box.ButtonOk.gameObject.activeSelf);
            Click(MessageBoxName, "OnButtonClick", (int)MessageBoxButton.Yes);
            Assert.Equal(new[] { MessageBoxButton.Yes }, answers);
            Assert.False(Box.IsVisible);

            // With these flags the box stops time (timeScale 0) and ignores overlay clicks until a
            // button is pressed, which restores timeScale 1.
            App.MessageBox.Show("Error", "Text", MessageBoxIcon.Error, new[] { MessageBoxButton.Ok }, true, false, answers.Add);
            StandIn.RunSeconds(1f);
            Assert.Equal(0f, Time.timeScale);
            Click(MessageBoxName, "OnScreenOverlayClick");
            Assert.True(Box.IsVisible);
            Click(MessageBoxName, "OnButtonClick", (int)MessageBoxButton.Ok);
            Assert.Equal(1f, Time.timeScale);

            // This box closes on an overlay click, and the callback receives Cancel as the third
            // answer.
            App.MessageBox.Show("Info", "Text", MessageBoxIcon.Info, MessageBoxButton.Ok, answers.Add);
            StandIn.RunSeconds(1f);
            Click(MessageBoxName, "OnScreenOverlayClick");
            Assert.False(Box.IsVisible);
            Assert.Equal(new[] { MessageBoxButton.Yes, MessageBoxButton.Ok, MessageBoxButton.Cancel }, answers);
        }

        // J15: title, text and its character count within the limit; OK and Cancel hand the text to the callback.
        [Fact]
        public void TextInputDialogHandsBackTheText()
        {
            StartGame();
            var dialog = App.TextInputDialog;
            Assert.False(dialog.IsVisible);
            MessageBoxButton answer = MessageBoxButton.No;
            string text = null;

            dialog.Show("Title", "abc", (button, value) => { answer = button; text = value; });
            StandIn.RunSeconds(1f);
            Assert.True(dialog.IsVisible);
            Assert.Equal("Title", dialog.Title.text);
            // The counter shows the text length against the 200-character limit: "abc" gives
            // 3/200.
            Assert.Equal("3/200", dialog.Length.text);
            // The text is set directly and OnValueChanged is sent by hand; 250 characters are cut
            // to the 200 limit, both in the counter and in the text handed back.
            dialog.InputField.text = new string('x', 250);
            Click(TextInputDialogName, "OnValueChanged");
            Assert.Equal("200/200", dialog.Length.text);
            Click(TextInputDialogName, "OnButtonClick", (int)MessageBoxButton.Ok);
            Assert.False(dialog.IsVisible);
            Assert.Equal(MessageBoxButton.Ok, answer);
            Assert.Equal(new string('x', 200), text);

            dialog.Show("Title", "abc", (button, value) => { answer = button; text = value; });
            StandIn.RunSeconds(1f);
            // Escape closes the dialog and answers Cancel.
            PressKey(KeyCode.Escape);
            Assert.False(dialog.IsVisible);
            Assert.Equal(MessageBoxButton.Cancel, answer);
        }

        // J16: past the invitation level, entering Upgrades online invites once; Yes, the instructions and the e-mail reach analytics.
        [Fact]
        public void BetaTestInvitationSendsTheEmailOnce()
        {
            // Makes the internet reachable, as Online does, before the game starts.
            Environment.SetEnvironmentVariable("SEABATTLE_INTERNET", "ReachableViaLocalAreaNetwork");
            StartGame();
            // Levels 1 up to BetaTestInvitationLevel are added to the in-memory progress, with
            // three stars each.
            for (var level = 1; level <= Constants.BetaTestInvitationLevel; level++)
                Game.Progress.Levels.Add(new LevelProgressInfo { Level = level, Stars = 3 });

            StandIn.RunSeconds(0.5f);
            LoadScene(4);
            Assert.True(Box.IsVisible);
            Assert.Equal(Localization.Translate(Language.English, ResourceStrings.BetaTestInvitationTitle), Box.Title.text);
            Click(MessageBoxName, "OnButtonClick", (int)MessageBoxButton.Yes);
            Assert.Equal(Localization.Translate(Language.English, ResourceStrings.BetaTestInvitationInstruction), Box.Message.text);
            Click(MessageBoxName, "OnButtonClick", (int)MessageBoxButton.Ok);
            Assert.True(App.TextInputDialog.IsVisible);
            // The entered address must be reported as the Action of a hit whose Value starts with
            // "Beta tester email".
            App.TextInputDialog.InputField.text = "tester@mail.example";
            Click(TextInputDialogName, "OnButtonClick", (int)MessageBoxButton.Ok);

            Assert.Contains(App.GoogleAnalyticsV4.StandInHits, hit => hit.Value.StartsWith("Beta tester email") && hit.Action == "tester@mail.example");
            // Leaving for scene 3 and coming back must not invite again, because
            // BetaTestInvitationShown was saved.
            LoadScene(3);
            LoadScene(4);
            Assert.False(Box.IsVisible);
            var saved = new GameProgress();
            Assert.True(saved.Load());
            Assert.True(saved.BetaTestInvitationShown);
        }

        private void StartGameWithSettingsButton()
        {
            // Registered before StartGame so the button exists in scene 1 once start-up has loaded
            // it.
            StandIn.SetSceneContent(1, () => new GameObject("SettingsButton").AddComponent<Assets.Scripts.Scenes.SettingsButton>());
            StartGame();
        }

        /// <summary>
        /// Leaves the outcome on the message box for the caller to check; the box is not closed
        /// here.
        /// </summary>
        private void EnterCode(string code)
        {
            Click("SettingsButton", "OnClick");
            Click(SettingsDialogName, "OnClick", (int)SettingsDialogButton.EnterCode);
            Assert.True(App.TextInputDialog.IsVisible);
            App.TextInputDialog.InputField.text = code;
            Click(TextInputDialogName, "OnButtonClick", (int)MessageBoxButton.Ok);
        }
    }
}
