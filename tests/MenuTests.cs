/*
 * Walks the menus and the upgrade screens: the first-run demo, the Start, Mode and Levels scenes,
 * and buying and resetting upgrades. Each test registers a scene's objects with
 * StandIn.SetSceneContent before starting, so loading that scene builds them with Make. It then
 * starts the game past the demo with StartMenus, presses buttons by sending their handler messages
 * and follows the scene changes with WaitForScene. Progress is set directly through Game.Progress
 * before a scene loads, so the scene reads it. Message boxes are read through MessageText and
 * answered with ClickMessageBox, and RestartGame checks what was saved.
 */
using System;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Scenes;
using Assets.Scripts.Scenes.Levels;
using Assets.Scripts.Scenes.Upgrades;
using UnityEngine;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Helpers;
using Xunit;
using UIText = UnityEngine.UI.Text;

namespace SeaBattle.Tests
{
    /// <summary>
    /// Menus and upgrades: the first-run demo (J2), Start (J9), Mode (J10), Levels (J11), Upgrades (J26-J29).
    /// </summary>
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Scene index used for the Upgrades scene, both to register its content and to compare
        /// with the active scene.
        /// </summary>
        private const int Upgrades = 4;

        [Fact]
        public void FirstRunPlaysTheDemoLevelThenResetsTheParts()
        {
            StartGame();
            StandIn.RunSeconds(0.5f);
            // The very first start is in demo mode; the Mode scene then shows the demo message,
            // and Ok goes straight to the demo level with every part at its demo level.
            Assert.True(Game.Progress.DemoMode);

            LoadScene(Scene.Mode);
            Assert.Equal(Translate(ResourceStrings.DemoStartMessage), MessageText);
            ClickMessageBox(MessageBoxButton.Ok);
            WaitForScene(Scene.Level);
            Assert.Equal(Specification.DemoLevel.GetLevel(), Game.CurrentLevel.Level);
            Assert.All(Game.Progress.Parts, p => Assert.Equal(Specification.DemoLevel.GetPartLevel(p.Part), p.Level));

            // Completing the demo leads to Upgrades with the demo-completed message; after a new
            // start demo mode is off and every part is back at level 1.
            Game.CompleteDemoLevel(true);
            RunUntil(() => App.Scenes.GetActiveScene() == Upgrades && App.MessageBox.IsVisible);
            Assert.Equal(Translate(ResourceStrings.DemoCompletedMessage), MessageText);

            RestartGame();
            Assert.False(Game.Progress.DemoMode);
            Assert.All(Game.Progress.Parts, p => Assert.Equal(1, p.Level));
        }

        [Fact]
        public void StartSceneIsLocalisedAndItsBackgroundLeadsToMode()
        {
            UIText tapText = null;
            GameObject background = null;
            StandIn.SetSceneContent(Scene.Intro, () =>
            {
                // The tap label is a UI Text with the Start scene's Text behaviour on the same
                // object, so the label's text is what that behaviour writes.
                tapText = Make<UIText>("Text");
                tapText.gameObject.AddComponent<Assets.Scripts.Scenes.Start.Text>();
                background = Make<Assets.Scripts.Scenes.Start.Background>("Background").gameObject;
            });
            StartMenus();

            // The label must equal the translation and must not be empty, so a missing translation
            // cannot pass as a match.
            Assert.Equal(Translate(ResourceStrings.TapToContinue), tapText.text);
            Assert.False(string.IsNullOrEmpty(tapText.text));

            ClickOn(background, "OnClick");
            WaitForScene(Scene.Mode);
        }

        [Fact]
        public void ModeSceneLeadsToLevelsOrToASurvivalLevel()
        {
            // Mode's buttons pass the GameMode as an int: Campaign leads to Levels, while Survival
            // goes straight into a level with the level music playing.
            StandIn.SetSceneContent(Scene.Mode, () => Make<Assets.Scripts.Scenes.Mode.Buttons>("Buttons"));
            StartMenus();

            LoadScene(Scene.Mode);
            var buttons = UnityEngine.Object.FindObjectsOfType<Assets.Scripts.Scenes.Mode.Buttons>().Single();
            Assert.Equal(Translate(ResourceStrings.Campaign), buttons.ButtonCampaign.GetComponentInChildren<UIText>().text);
            Click("Buttons", "OnClick", (int)GameMode.Campaign);
            WaitForScene(Scene.Levels);
            Assert.Equal(GameMode.Campaign, Game.GameMode);

            LoadScene(Scene.Mode);
            Click("Buttons", "OnClick", (int)GameMode.Survival);
            WaitForScene(Scene.Level);
            Assert.Equal(GameMode.Survival, Game.GameMode);
            Assert.True(App.AudioSources.Get(Music.Level).isPlaying);
        }

        [Fact]
        public void LevelsScenePagesTheFinishedLevelsAndStartsTheSecondClickedOne()
        {
            StandIn.SetSceneContent(Scene.Levels, () =>
            {
                var view = Make<LevelsView>("LevelsView");
                // A page of 2 rows by 4 columns; with levels 1 and 2 finished, levels 1 to 3 are
                // shown, 3 being the next one to play.
                view.Rows = 2;
                view.Columns = 4;
            });
            StartMenus();
            Game.Progress.Levels.Add(new LevelProgressInfo { Level = 1, Stars = 3 });
            Game.Progress.Levels.Add(new LevelProgressInfo { Level = 2, Stars = 1 });

            LoadScene(Scene.Levels);
            // Views are keyed by the level number in their label, so the checks below do not
            // depend on the order the objects are found in.
            var views = UnityEngine.Object.FindObjectsOfType<LevelInfoView>().ToDictionary(v => int.Parse(v.Text.text));
            Assert.Equal(new[] { 1, 2, 3 }, views.Keys.OrderBy(l => l));
            // Level 2 has one star: its first star is opaque and the other two have alpha 0.2.
            Assert.Equal(new[] { 1f, 0.2f, 0.2f }, views[2].Stars.Select(s => s.color.a));
            // The next unplayed level starts selected; the first click on level 2 only moves the
            // selection and loads nothing.
            Assert.True(views[3].Checked);

            ClickOn(views[2].gameObject, "OnClick");
            Assert.True(views[2].Checked);
            Assert.False(views[3].Checked);
            Assert.NotEqual(Scene.Level, App.Scenes.GetActiveScene());

            // A second click on the selected level starts it.
            ClickOn(views[2].gameObject, "OnClick");
            WaitForScene(Scene.Level);
            Assert.Equal(2, Game.CurrentLevel.Level);
        }

        [Fact]
        public void LevelsBackAndNextPlaysTheSelectedLevelWithTheLevelMusic()
        {
            StandIn.SetSceneContent(Scene.Levels, () =>
            {
                var view = Make<LevelsView>("LevelsView");
                view.Rows = 2;
                view.Columns = 4;
                Make<Assets.Scripts.Scenes.Levels.BackButton>("BackButton");
                Make<Assets.Scripts.Scenes.Levels.NextButton>("NextButton");
            });
            // The Level scene only needs its level label here, filled by LevelText with the
            // translated current-level format.
            UIText levelText = null;
            StandIn.SetSceneContent(Scene.Level, () =>
            {
                levelText = Make<UIText>("LevelText");
                levelText.gameObject.AddComponent<Assets.Scripts.Scenes.Level.LevelText>();
            });
            StartMenus();
            Game.Progress.Levels.Add(new LevelProgressInfo { Level = 1, Stars = 3 });
            Game.GameMode = GameMode.Campaign;

            LoadScene(Scene.Levels);
            // Back returns to Mode, while Next plays the selected level, by default level 2 after
            // finished level 1, swapping intro music for level music.
            Click("BackButton", "OnClick");
            WaitForScene(Scene.Mode);

            LoadScene(Scene.Levels);
            Click("NextButton", "OnClick");
            WaitForScene(Scene.Level);
            Assert.Equal(string.Format(Translate(ResourceStrings.CurrentLevel), 2), levelText.text);
            Assert.True(App.AudioSources.Get(Music.Level).isPlaying);
            Assert.False(App.AudioSources.Get(Music.Intro).isPlaying);

            LoadScene(Scene.Levels);
            var views = UnityEngine.Object.FindObjectsOfType<LevelInfoView>().ToDictionary(v => int.Parse(v.Text.text));
            // Selecting level 1 first makes Next play it instead; no errors may have been logged
            // over the whole test.
            ClickOn(views[1].gameObject, "OnClick");
            Click("NextButton", "OnClick");
            WaitForScene(Scene.Level);
            Assert.Equal(string.Format(Translate(ResourceStrings.CurrentLevel), 1), levelText.text);
            Assert.Empty(Errors);
        }

        [Fact]
        public void UpgradesBuyAPartLevelWithStars()
        {
            // Armory and Armor parts are made under one parent in the Upgrades scene.
            Part armory = null, armor = null;
            StandIn.SetSceneContent(Upgrades, () =>
            {
                var parts = new GameObject("Parts").transform;
                armory = MakePart(UpgradePartTypeId.Armory, parts);
                armor = MakePart(UpgradePartTypeId.Armor, parts);
            });
            StartMenus();
            LoadScene(Upgrades);

            // Info shows the part's description; with no stars an upgrade is refused, and Armor is
            // refused with a message that includes 10.
            ClickOn(armory.gameObject, "OnInfoButtonClick");
            Assert.Equal(Translate(ResourceStrings.ArmoryInfo), MessageText);
            ClickMessageBox(MessageBoxButton.Ok);

            ClickOn(armory.gameObject, "OnUpgradeButtonClick");
            Assert.Equal(Translate(ResourceStrings.UpgradeNotEnoughStars), MessageText);
            ClickMessageBox(MessageBoxButton.Ok);

            ClickOn(armor.gameObject, "OnUpgradeButtonClick");
            Assert.Equal(string.Format(Translate(ResourceStrings.NotAvailableMessage), 10), MessageText);
            ClickMessageBox(MessageBoxButton.Ok);

            // With 100 stars the first two clicks raise Armory to level 1 and then 2; the stars
            // left are 100 minus the level 2 cost.
            Game.Progress.AddStars(100);
            ClickOn(armory.gameObject, "OnUpgradeButtonClick");
            Assert.Equal(1, PartLevel(UpgradePartTypeId.Armory));
            ClickOn(armory.gameObject, "OnUpgradeButtonClick");
            Assert.Equal(2, PartLevel(UpgradePartTypeId.Armory));
            Assert.Equal(100 - Specification.UpgradePart.GetCost(UpgradePartTypeId.Armory, 2), Game.Progress.Stars);

            // Of four more clicks only one raises Armory, to level 3, and the message box then
            // offers the levels from 4 to 10, since Range(4, 7) yields 4 through 10, for the sum
            // of their costs.
            ClickOn(armory.gameObject, "OnUpgradeButtonClick");
            ClickOn(armory.gameObject, "OnUpgradeButtonClick");
            ClickOn(armory.gameObject, "OnUpgradeButtonClick");
            ClickOn(armory.gameObject, "OnUpgradeButtonClick");
            Assert.Equal(3, PartLevel(UpgradePartTypeId.Armory));
            var toMax = Enumerable.Range(4, 7).Sum(l => Specification.UpgradePart.GetCost(UpgradePartTypeId.Armory, l));
            Assert.Equal(string.Format(Translate(ResourceStrings.WouldYouLikeToUpgradePartToMax), toMax), MessageText);
            // Yes buys all of them at once: Armory reaches 10 with 10 stars left, and a new start
            // shows the same.
            ClickMessageBox(MessageBoxButton.Yes);
            Assert.Equal(10, PartLevel(UpgradePartTypeId.Armory));
            Assert.Equal(10, Game.Progress.Stars);

            RestartGame();
            Assert.Equal(10, PartLevel(UpgradePartTypeId.Armory));
            Assert.Equal(10, Game.Progress.Stars);
        }

        [Fact]
        public void UpgradesResetRefundsTheStars()
        {
            StandIn.SetSceneContent(Upgrades, () => Make<ResetButton>("ResetButton"));
            StartMenus();
            // Two levels at three stars each and six added stars; the two upgrades spend them all,
            // which the zero check confirms before resetting.
            Game.Progress.Levels.Add(new LevelProgressInfo { Level = 1, Stars = 3 });
            Game.Progress.Levels.Add(new LevelProgressInfo { Level = 2, Stars = 3 });
            Game.Progress.AddStars(6);
            Game.Progress.Upgrade(UpgradePartTypeId.Engine);
            Game.Progress.Upgrade(UpgradePartTypeId.Armory);
            Assert.Equal(0, Game.Progress.Stars);
            LoadScene(Upgrades);

            Click("ResetButton", "OnClick");
            // Confirming the reset refunds all six stars and puts every part back at level 1, and
            // a new start keeps that state.
            ClickMessageBox(MessageBoxButton.Yes);
            Assert.Equal(6, Game.Progress.Stars);
            Assert.All(Game.Progress.Parts, p => Assert.Equal(1, p.Level));

            RestartGame();
            Assert.Equal(6, Game.Progress.Stars);
            Assert.All(Game.Progress.Parts, p => Assert.Equal(1, p.Level));
        }

        [Fact]
        public void UpgradesExtraWeaponsBuyLevelsAndMoveCharges()
        {
            ExtraWeaponItem item = null;
            ExtraWeaponItemInfo info = null;
            StandIn.SetSceneContent(Upgrades, () =>
            {
                // The item and its info both handle Freeze; the arrow gets an Animator and the
                // pulse effect an Image before the scene starts.
                item = Make<ExtraWeaponItem>("ExtraWeaponItem");
                item.ExtraWeaponId = ExtraWeaponId.Freeze;
                Add<Animator>(item.Arrow.gameObject);
                Add<UnityEngine.UI.Image>(item.ArrowImagePulseEffect.gameObject);
                info = Make<ExtraWeaponItemInfo>("ExtraWeaponItemInfo");
                info.ExtraWeaponId = ExtraWeaponId.Freeze;
            });
            StartMenus();
            // Fifteen stars and two buffer increases are set before loading; the cost is read from
            // the item's own label, so the test follows whatever price it shows.
            Game.Progress.AddStars(15);
            Game.Progress.ExtraWeaponBufferIncrease();
            Game.Progress.ExtraWeaponBufferIncrease();
            LoadScene(Upgrades);

            var costShown = int.Parse(item.Cost.text);
            ClickOn(item.gameObject, "OnUpgradeButtonClick");
            Assert.Equal(15 - costShown, Game.Progress.Stars);
            Assert.Equal(2, Game.Progress.ExtraWeapons.Single(w => w.Id == ExtraWeaponId.Freeze).Level);

            // Id 1 moves a charge from the buffer to Freeze and -1 moves it back, so taps of 1, 1
            // and -1 move a net one charge: Freeze holds 1 and the buffer 1.
            Tap(info.gameObject, 1);
            Tap(info.gameObject, 1);
            Tap(info.gameObject, -1);
            Assert.Equal(1, Game.Progress.GetExtraWeaponCount(ExtraWeaponId.Freeze));
            Assert.Equal(1, Game.Progress.ExtraWeaponBuffer);

            // Both the weapon's level and the charge split must survive a new start.
            RestartGame();
            Assert.Equal(2, Game.Progress.ExtraWeapons.Single(w => w.Id == ExtraWeaponId.Freeze).Level);
            Assert.Equal(1, Game.Progress.GetExtraWeaponCount(ExtraWeaponId.Freeze));
            Assert.Equal(1, Game.Progress.ExtraWeaponBuffer);
        }

        [Fact]
        public void UpgradesNextAndBackPerModeWithTheSurvivalTipOnce()
        {
            StandIn.SetSceneContent(Upgrades, () =>
            {
                Make<Assets.Scripts.Scenes.Upgrades.NextButton>("NextButton");
                Make<Assets.Scripts.Scenes.Upgrades.BackButton>("BackButton");
                Make<SurvivalMode>("SurvivalMode");
            });
            StartMenus();
            // Campaign with level 1 chosen; Upgrades shows no message, Next plays the level and
            // Back returns to Levels.
            Game.GameMode = GameMode.Campaign;
            Game.InitLevel(1);

            LoadScene(Upgrades);
            Assert.False(App.MessageBox.IsVisible);
            Click("NextButton", "OnClick");
            WaitForScene(Scene.Level);

            LoadScene(Upgrades);
            Click("BackButton", "OnClick");
            WaitForScene(Scene.Levels);

            // In survival the Upgrades scene shows the survival score tip on its first load and
            // marks it shown; Back then leads to Mode, and a later load shows no tip.
            Game.GameMode = GameMode.Survival;
            LoadScene(Upgrades);
            Assert.True(App.MessageBox.IsVisible);
            Assert.True(Game.Progress.IsTipShown(Assets.Scripts.AppServices.TipId.SurvivalModeScore));
            ClickMessageBox(MessageBoxButton.Ok);
            Click("BackButton", "OnClick");
            WaitForScene(Scene.Mode);

            LoadScene(Upgrades);
            Assert.False(App.MessageBox.IsVisible);
        }

        [Fact]
        public void UpgradesAskToRateTheGameAfterACompletedLevel()
        {
            // The game must see itself online to ask for a rating; enough finished one-star levels
            // are added to reach the rating threshold.
            Environment.SetEnvironmentVariable("SEABATTLE_INTERNET", "ReachableViaLocalAreaNetwork");
            StandIn.SetSceneContent(Upgrades, () => Make<RateUs>("RateUs"));
            StartMenus();
            for (var level = 1; level <= Constants.RateUsLevel; level++)
                Game.Progress.Levels.Add(new LevelProgressInfo { Level = level, Stars = 1 });

            // After a completed level, Yes to the first question and Yes to the rating request
            // open the store page.
            PlayAndComplete();
            Assert.Equal(Translate(ResourceStrings.RateUsDoYouLikeThisGameMessage), MessageText);
            ClickMessageBox(MessageBoxButton.Yes);
            Assert.Equal(Translate(ResourceStrings.RateUsOnPlayMarketMessage), MessageText);
            ClickMessageBox(MessageBoxButton.Yes);
            Assert.Equal("market://details?id=com.teltanor.seabattle.game", StandIn.LastOpenedUrl);

            // Resetting RateUsLevel to 0 lets the game ask again after the next level.
            Game.Progress.RateUsLevel = 0;
            PlayAndComplete();
            // Ok on the first question leads to the feedback offer; Yes opens the text input, and
            // its Ok must log a Feedback event that includes the typed text.
            ClickMessageBox(MessageBoxButton.Ok);
            Assert.Equal(Translate(ResourceStrings.RateUsFeedbackMessage), MessageText);
            ClickMessageBox(MessageBoxButton.Yes);
            Assert.True(App.TextInputDialog.IsVisible);
            App.TextInputDialog.InputField.text = "More submarines, please";
            Click("TextInputDialog(Clone)", "OnButtonClick", (int)MessageBoxButton.Ok);
            Assert.Contains(Messages, m => m.Contains("event Feedback") && m.Contains("More submarines, please"));
        }

        // Helpers

        /// <summary>
        /// Starts the game past its demo (as once the demo was played) and lets the Start scene finish loading.
        /// </summary>
        private void StartMenus()
        {
            // Half a second lets the start finish before demo mode is switched off, so later
            // scenes see a player past the demo.
            StartGame();
            StandIn.RunSeconds(0.5f);
            Game.Progress.DemoMode = false;
        }

        /// <summary>
        /// Runs until the scene is loaded and its loading has completed (a loading screen with a fact is tapped).
        /// </summary>
        private void WaitForScene(int scene)
        {
            // Waits for the scene, then gives it one second; a loading screen still shown is
            // tapped to pass its fact before waiting for it to hide.
            RunUntil(() => App.Scenes.GetActiveScene() == scene);
            StandIn.RunSeconds(1f);
            if (App.LoadingScreen.IsVisible)
                Click("LoadingScreen(Clone)", "OnBackgroundClick");
            RunUntil(() => !App.LoadingScreen.IsVisible);
        }

        /// <summary>
        /// Plays the next campaign level from Upgrades and completes it, as the level's end does.
        /// </summary>
        private void PlayAndComplete()
        {
            Game.GameMode = GameMode.Campaign;
            // Plays the level after the current one and completes it with one star and 100 points,
            // as the end of a level reports it.
            Game.InitLevel(Game.Progress.CurrentLevel + 1);
            Game.LoadLevel();
            WaitForScene(Scene.Level);
            Game.CompleteLevel(LevelProgressAction.Completed, new LevelProgressData
            {
                EarnedStars = 1, LevelStars = 1, EarnedScore = new SecureNumber(100), LevelScore = new SecureNumber(100)
            });
            // Completion returns to Upgrades; the wait ends when a message box is up there, and
            // one more second lets it settle.
            RunUntil(() => App.Scenes.GetActiveScene() == Upgrades && App.MessageBox.IsVisible);
            StandIn.RunSeconds(1f);
        }

        private Part MakePart(UpgradePartTypeId type, Transform parent)
        {
            // The object is named after the part type; its arrow gets an Animator, and each of its
            // two images an Image and a pulse effect.
            var part = Make<Part>(type.ToString(), parent);
            part.UpgradePart = type;
            Add<Animator>(part.Arrow.gameObject);
            foreach (var image in new[] { part.ImagePart, part.ImageConfirm })
            {
                Add<UnityEngine.UI.Image>(image);
                Add<Assets.Scripts.Effects.ImagePulseEffect>(image);
            }
            return part;
        }

        private int PartLevel(UpgradePartTypeId type)
        {
            // Parts must hold exactly one entry per type, or Single throws.
            return Game.Progress.Parts.Single(p => p.Part == type).Level;
        }

        /// <summary>
        /// A short press on a charge button: pointer down and up.
        /// </summary>
        private static void Tap(GameObject target, int id)
        {
            // Down and up are sent with the same id, and one second is run so the change is
            // applied.
            target.SendMessage("OnButtonDown", id);
            target.SendMessage("OnButtonUp", id);
            StandIn.RunSeconds(1f);
        }

        private string Translate(ResourceString text)
        {
            // Uses the settings' language, so expected texts follow whatever language the game
            // runs in.
            return Localization.Translate(Game.Settings.Language, text);
        }

        private string MessageText
        {
            get
            {
                // Reading the text first asserts that a message box is showing, so a test fails
                // here rather than reading a stale message.
                Assert.True(App.MessageBox.IsVisible);
                return ((Assets.Scripts.AppServices.MessageBox)App.MessageBox).Message.text;
            }
        }

        private static void ClickMessageBox(MessageBoxButton button)
        {
            // Answers the shown message box by sending the chosen button's int to the message box
            // object.
            Click("MessageBox(Clone)", "OnButtonClick", (int)button);
        }

        private static void ClickOn(GameObject target, string handler, object argument = null)
        {
            // Sends the handler message with an optional argument, then runs one second so any
            // scene change or message box can start.
            target.SendMessage(handler, argument);
            StandIn.RunSeconds(1f);
        }

        /// <summary>
        /// A scene object as the scene file holds it: the component, a blank child for each of its unset
        /// references, and a label on each button.
        /// </summary>
        private static T Make<T>(string name, Transform parent = null) where T : Component
        {
            var gameObject = new GameObject(name);
            if (parent != null)
                gameObject.transform.SetParent(parent, false);
            var component = Add<T>(gameObject);
            StandIn.FillPlaceholders(component);
            foreach (var button in gameObject.GetComponentsInChildren<UnityEngine.UI.Selectable>())
            {
                if (button.GetComponentInChildren<UIText>() == null)
                    Make<UIText>("Text", button.transform);
            }
            return component;
        }

        private static T Add<T>(GameObject gameObject) where T : Component
        {
            // Returns the component already on the object if there is one, so a second Add of the
            // same type reuses it instead of adding another.
            return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
        }
    }
}
