using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts;
using Assets.Scripts.AppServices;
using Assets.Scripts.Scenes;
using Assets.Scripts.Scenes.Level;
using Assets.Scripts.Scenes.Level.Fishes;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.API;
using Xunit;
using Object = UnityEngine.Object;

namespace SeaBattle.Tests
{
    /// <summary>
    /// A level (J17-J25). The Level scene is an engine asset: its objects are built here as the scene would hold and
    /// wire them; everything the game loads itself comes from the project's Resources.
    /// </summary>
    public class LevelTests : GameTest
    {
        /// <summary>
        /// Read through Game on every access, so after a restart or reload these return the new
        /// level's objects; tests that need the old LevelManager keep it in a local and wait until
        /// Level differs from it.
        /// </summary>
        private LevelManager Level { get { return Game.LevelManager; } }

        private Ship Ship { get { return Level.Ship; } }

        private LevelEnemies Enemies { get { return Level.Enemies; } }

        // J17: submarines spawn as Specification says, the ship moves, a bomb destroys one, its box rises, catching it scores.
        [Fact]
        public void CampaignLevelPlays()
        {
            // Level 1 in campaign mode; the submarine count comes from Specification and is
            // compared with the enemies' total, not a fixed number.
            StartLevel(GameMode.Campaign, 1);

            var submarine = NextSubmarine();
            Assert.Equal(Specification.Level.GetSubmarinesCountForLevel(1).Values.Sum(), Enemies.TotalSubmarinesCount);
            Assert.Equal(SubmarineSize.Small, submarine.Size);

            // The movement button is pressed and released with argument 0; the ship's x must grow,
            // so that direction moves it right.
            var x = Ship.transform.localPosition.x;
            Click("Buttons", "OnMovementButtonDown", 0);
            Click("Buttons", "OnMovementButtonUp", 0);
            Assert.True(Ship.transform.localPosition.x > x);

            // The box left by the destroyed submarine must rise on its own over one second, so its
            // y is sampled before running the clock.
            var reward = DestroyWithBomb(submarine);
            var y = reward.transform.localPosition.y;
            StandIn.RunSeconds(1f);
            Assert.True(reward.transform.localPosition.y > y);

            // Catching the box is simulated as the box's trigger meeting the ship, and one frame
            // lets the score and its label update.
            Meet(reward, Ship);
            StandIn.RunFrame();
            // Both sides are cast to int because Ship.Score is a SecureNumber; the label must show
            // the same integer as text.
            Assert.Equal((int)Specification.Reward.GetScore(SubmarineSize.Small), (int)Ship.Score);
            Assert.Equal(((int)Ship.Score).ToString(), Level.Score.Text.text);
            Assert.Equal(1, Enemies.DestroyedSubmarinesCount);
        }

        // J20: all destroyed and boxes gone -> completed dialog with stars; Back saves stars, score, level and loads Upgrades.
        [Fact]
        public void CompletedLevelIsSavedOnBack()
        {
            StartLevel(GameMode.Campaign, 1);
            // The box is caught right away, so nothing is left floating and the level can
            // complete.
            Meet(DestroyWithBomb(NextSubmarine()), Ship);

            // Two extra seconds let the dialog finish showing its stars before they are counted.
            RunUntil(() => App.LevelCompletedDialog.IsVisible);
            StandIn.RunSeconds(2f);
            // The star count comes from LevelManager's own private GetStars, reached by
            // reflection, so the test checks the dialog against the game's rule rather than its
            // own copy of it.
            var stars = GetStars(Ship.Score, Specification.Level.GetMaxScore(1));
            Assert.Equal(3, stars);
            Assert.Equal(stars, App.LevelCompletedDialog.Stars.Count(s => s.gameObject.activeSelf));

            App.LevelCompletedDialog.OnButtonClick((int)LevelCompletedDialoggButton.Back);
            // Scene 4 is the value MenuTests names Upgrades; the loading screen must also be gone
            // before restarting, so the save has happened.
            RunUntil(() => App.Scenes.GetActiveScene() == 4 && !App.LoadingScreen.IsVisible);

            // A new start reloads progress, so these checks prove level 1's three stars and 50
            // points were saved, both in the level entry and in the totals.
            RestartGame();
            var level = Game.Progress.Levels.Single(l => l.Level == 1);
            Assert.Equal(3, level.Stars);
            Assert.Equal(50, level.Score);
            Assert.Equal(3, Game.Progress.Stars);
            Assert.Equal(50, (int)Game.Progress.Score);
        }

        // J20: the ship destroyed -> failed; Restart plays the same level again.
        [Fact]
        public void DestroyedShipFailsTheLevelAndRestartPlaysItAgain()
        {
            StartLevel(GameMode.Campaign, 1);
            // The submarine is armed and its rockets are delivered to the ship until it counts as
            // damaged, which ends the level as failed.
            HitShipWithRocketsUntilDestroyed(NextSubmarine());

            RunUntil(() => App.LevelCompletedDialog.IsVisible);
            // The title is compared with the English translation of the failure string, so the
            // game runs in English here.
            Assert.Equal(Localization.Translate(Language.English, ResourceStrings.LevelFailed), App.LevelCompletedDialog.TitleText.text);

            // Restart builds a new LevelManager, so the failed one is kept to wait for the swap;
            // the level number stays 1 and nothing is added to progress.
            var failed = Level;
            App.LevelCompletedDialog.OnButtonClick((int)LevelCompletedDialoggButton.Restart);
            RunUntil(() => Level != failed);
            WaitForLevel();
            Assert.NotSame(failed, Level);
            Assert.Equal(1, Game.CurrentLevel.Level);
            Assert.Empty(Game.Progress.Levels);
        }

        // J22: pause stops time, resume goes on; restart reloads the level; exit goes to Levels; the app pausing pauses.
        [Fact]
        public void PauseDialogStopsTimeAndLeads()
        {
            StartLevel(GameMode.Campaign, 1);
            var submarine = NextSubmarine();

            // The pause button sets the time scale to 0, so one second of clock must leave the
            // submarine's x unchanged.
            Click("PauseButton", "OnClick");
            Assert.True(App.PauseDialog.IsVisible);
            Assert.Equal(0f, Time.timeScale);
            var x = submarine.transform.localPosition.x;
            StandIn.RunSeconds(1f);
            Assert.Equal(x, submarine.transform.localPosition.x);

            // Close restores a time scale of 1, and the same second of clock now moves the
            // submarine.
            App.PauseDialog.OnButtonClick((int)PauseDialogButton.Close);
            StandIn.RunSeconds(1f);
            Assert.False(App.PauseDialog.IsVisible);
            Assert.Equal(1f, Time.timeScale);
            Assert.NotEqual(x, submarine.transform.localPosition.x);

            // The application pause message alone opens the dialog, with no button press.
            StandIn.SendApplicationPause(true);
            StandIn.RunSeconds(1f);
            Assert.True(App.PauseDialog.IsVisible);
            var paused = Level;
            // Restarting from a paused level must also reset the time scale to 1, or the new level
            // would start frozen.
            App.PauseDialog.OnButtonClick((int)PauseDialogButton.Restart);
            RunUntil(() => Level != paused);
            WaitForLevel();
            Assert.NotSame(paused, Level);
            Assert.Equal(1f, Time.timeScale);

            // Exit leads to the Levels scene and again leaves the time scale at 1.
            Click("PauseButton", "OnClick");
            App.PauseDialog.OnButtonClick((int)PauseDialogButton.Exit);
            RunUntil(() => App.Scenes.GetActiveScene() == Scene.Levels && !App.LoadingScreen.IsVisible);
            Assert.Equal(1f, Time.timeScale);
        }

        // J18: armor is health, repair heals, the shield destroys a rocket, the mega bomb hits all in its radius, the magnet pulls a box.
        [Fact]
        public void PartsWorkInPlay()
        {
            // Level 2 with five parts forced available and Armor at level 2; the callback runs
            // before the level loads, so the ship reads these values when it is built.
            StartLevel(GameMode.Campaign, 2, progress =>
            {
                new[] { UpgradePartTypeId.Armor, UpgradePartTypeId.Repair, UpgradePartTypeId.Shield, UpgradePartTypeId.MegaBomb, UpgradePartTypeId.Magnet }
                    .ToList().ForEach(progress.ForcePartAvailability);
                progress.Parts.Single(p => p.Part == UpgradePartTypeId.Armor).Level = 2;
            });
            Assert.Equal(Specification.UpgradePart.GetValue(UpgradePartTypeId.Armor, 2), Ship.MaxHealth);
            var submarine = NextSubmarine();
            // Two submarines are needed so the mega bomb can be shown hitting more than one; the
            // second is whichever active one is not the first.
            RunUntil(() => Enemies.ActiveSubmarinesCount == 2);
            var other = Enemies.ActiveSubmarines.Single(s => s != submarine);
            // Only an armed submarine fires, so the first one is armed before waiting for its
            // rocket.
            Arm(submarine);

            Meet(NextRocket(), Ship);
            var damaged = Ship.Health;
            // Damage depends on the firing submarine's size, so one hit leaves MaxHealth minus
            // that value; five seconds later Repair must have raised health above it.
            Assert.Equal(Ship.MaxHealth - Specification.Rocket.GetDamage(submarine.Size), damaged);
            StandIn.RunSeconds(5f);
            Assert.True(Ship.Health > damaged, "repair");

            // While the shield's particles play, a particle collision with a rocket's object must
            // deactivate that rocket.
            Click("Buttons", "OnShieldButtonClick");
            Assert.True(Ship.ShieldParticleSystem.isPlaying, "shield");
            var rocket = NextRocket();
            Ship.ShieldParticleSystem.gameObject.SendMessage("OnParticleCollision", rocket.gameObject);
            Assert.False(rocket.Active);

            // The first click launches the mega bomb; a message box that may appear is closed. The
            // bomb is then taken to the MegaBombLimit collider, and the second click sets it off.
            Click("Buttons", "OnMegaBombButtonClick");
            CloseMessageBox();
            var megaBomb = Object.FindObjectsOfType<MegaBomb>().Single(b => b.Active);
            Meet(megaBomb, GameObject.Find("MegaBombLimit").transform);
            Click("Buttons", "OnMegaBombButtonClick");
            // Both submarines meet the blast collider, so both count as destroyed, which is the
            // radius effect checked here.
            Meet(megaBomb.BombCollider, submarine);
            Meet(megaBomb.BombCollider, other);
            Assert.Equal(2, Enemies.DestroyedSubmarinesCount);

            StandIn.RunFrame();
            var reward = Object.FindObjectsOfType<Reward>().First(r => r.Active);
            var body = reward.GetComponent<Rigidbody2D>();
            // The box is put 80 units right of and 60 below the ship, at rest and without gravity,
            // so after one frame a negative x velocity can only come from the magnet pulling it
            // toward the ship.
            reward.transform.localPosition = Ship.transform.localPosition + new Vector3(80f, -60f);
            body.velocity = Vector2.zero;
            body.gravityScale = 0;
            StandIn.RunFrame();
            Assert.True(body.velocity.x < 0f, "magnet");
        }

        // J19: an extra weapon button shows its charges (or that it is locked), spends one and saves it.
        [Fact]
        public void ExtraWeaponButtonSpendsASavedCharge()
        {
            // Freeze is forced available with two saved charges before the level loads; Impulse
            // Bomb is left locked.
            StartLevel(GameMode.Campaign, 1, progress =>
            {
                progress.ForceExtraWeaponAvailability(ExtraWeaponId.Freeze);
                progress.SetExtraWeaponCount(ExtraWeaponId.Freeze, 2);
            });

            var buttons = Object.FindObjectsOfType<Buttons>().Single();
            Assert.Equal("2", buttons.ExtraWeaponFreeze.Text.text);
            // A locked weapon shows the locked sprite and hides its charge label.
            Assert.Same(buttons.ExtraWeaponLockedRightImage, buttons.ExtraWeaponImpulseBomb.Image.sprite);
            Assert.False(buttons.ExtraWeaponImpulseBomb.Text.gameObject.activeSelf);

            Click("Buttons", "OnFreezeButtonClick");
            Assert.Equal("1", buttons.ExtraWeaponFreeze.Text.text);

            // After a new start the saved count must be 1, so spending a charge in play is written
            // to progress.
            RestartGame();
            Assert.Equal(1, Game.Progress.GetExtraWeaponCount(ExtraWeaponId.Freeze));
        }

        // J23: survival rises as submarines fall; the run's score is kept as the best on Back.
        [Fact]
        public void SurvivalRisesAndKeepsTheBestRun()
        {
            // Survival starts at the level Specification gives for it, and its submarine total is
            // that level's sum.
            StartLevel(GameMode.Survival, 0);
            var total = Enemies.TotalSubmarinesCount;
            Assert.Equal(Specification.Level.GetSubmarinesCountForLevel(Specification.Survival.GetStartLevel()).Values.Sum(), total);

            Meet(DestroyWithBomb(NextSubmarine()), Ship);
            // Bombs submarines until more than 70% of the starting total is destroyed, e.g. with a
            // total of 10 the loop stops at 8 (8 > 7). After 1.5 seconds the total must have
            // grown.
            while (Enemies.DestroyedSubmarinesCount <= total * 0.7f)
                DestroyWithBomb(NextSubmarine());
            StandIn.RunSeconds(1.5f);
            Assert.True(Enemies.TotalSubmarinesCount > total);

            // The run's score is taken before the ship is destroyed and must reappear as the best
            // survival score after Back and a new start.
            var score = (int)Ship.Score;
            Assert.True(score > 0);
            HitShipWithRocketsUntilDestroyed(NextSubmarine());
            RunUntil(() => App.LevelCompletedDialog.IsVisible);
            App.LevelCompletedDialog.OnButtonClick((int)LevelCompletedDialoggButton.Back);
            RunUntil(() => App.Scenes.GetActiveScene() == 4 && !App.LoadingScreen.IsVisible);

            RestartGame();
            Assert.Equal(score, (int)Game.Progress.ScoreSurvival);
        }

        // J25: the editor's one-level start runs the ship and the enemies of the scene it sits in.
        [Fact]
        public void StandaloneStartsShipAndEnemies()
        {
            // The application's root stays inactive while its camera and canvases are assigned, so
            // its components wake with these references already set.
            var root = new GameObject("GameApplication");
            root.SetActive(false);
            var application = root.AddComponent<GameApplicationStandalone>();
            application.Camera = Add<Camera>(root, "Main Camera");
            application.Canvas = Add<Canvas>(root, "Canvas");
            application.ControlsCanvas = Add<Canvas>(root, "ControlsCanvas");
            root.SetActive(true);

            // The Level scene is built without a callback; Ship and Enemies are handed to the
            // application after it is active but before any frame runs.
            var level = BuildLevelScene(null).GetComponentInChildren<LevelManager>();
            application.Ship = level.Ship;
            application.Enemies = level.Enemies;
            StandIn.RunSeconds(3f);

            // After three seconds the enemies must be running, the engine's particles playing and
            // at least one submarine on screen.
            Assert.True(level.Enemies.Enabled);
            Assert.True(level.Ship.Engine.GetComponent<ParticleSystem>().isPlaying);
            Assert.NotEmpty(level.Enemies.ActiveSubmarines);
        }

        // J24: fishes follow the graphics quality (two groups at Medium, none at Low).
        [Fact]
        public void FishesFollowGraphicsQuality()
        {
            // The quality is set inside the progress callback so it is in place before the level
            // builds its fish groups.
            StartLevel(GameMode.Campaign, 1, progress => Game.Settings.GraphicsQuality = GraphicsQuality.Medium);
            Assert.Equal(2, Object.FindObjectsOfType<FishGroupController>().Length);
            Assert.NotEmpty(Object.FindObjectsOfType<FishControlled>());

            var medium = Level;
            // Low quality takes effect only after ReloadLevel; the new level must have no fish
            // groups at all.
            Game.Settings.GraphicsQuality = GraphicsQuality.Low;
            Game.ReloadLevel();
            RunUntil(() => Level != medium);
            WaitForLevel();
            Assert.Empty(Object.FindObjectsOfType<FishGroupController>());
        }

        // J21: online, the second failure of the session offers Continue; the watched video brings the ship back.
        [Fact]
        public void ContinueAfterSecondFailureByWatchingAVideo()
        {
            // The environment variable makes the game see itself online, which the Continue offer
            // needs.
            Environment.SetEnvironmentVariable("SEABATTLE_INTERNET", "ReachableViaLocalAreaNetwork");
            // The offer waits a minute after the session starts: this session began two minutes ago.
            StartLevel(GameMode.Campaign, 1, progress =>
                App.Analytics.GetCurrentSession().TimeStamp = DateTime.Now.AddMinutes(-2).ToString("g"));
            // The same dialog object serves both failures, so it is kept across the restart.
            var dialog = App.LevelCompletedDialog;
            HitShipWithRocketsUntilDestroyed(NextSubmarine());
            RunUntil(() => dialog.IsVisible);
            // The first failure of the session offers no Continue; after Restart and a second
            // failure the button is shown.
            Assert.False(dialog.ButtonContinue.gameObject.activeSelf);

            var failed = Level;
            dialog.OnButtonClick((int)LevelCompletedDialoggButton.Restart);
            RunUntil(() => Level != failed);
            WaitForLevel();
            HitShipWithRocketsUntilDestroyed(NextSubmarine());
            RunUntil(() => dialog.IsVisible);
            Assert.True(dialog.ButtonContinue.gameObject.activeSelf);

            var level = Level;
            // Continue keeps the same LevelManager and brings the ship back undamaged with the
            // enemies running; the session records one reward.
            Click("ButtonContinue", "OnClick");
            RunUntil(() => !dialog.IsVisible);
            Assert.Same(level, Level);
            Assert.False(Ship.Damaged);
            Assert.True(Enemies.Enabled);
            Assert.Equal(1, App.Analytics.GetCurrentSession().AdManagerData.ContinueRewardObtained);
        }

        // J24: with the Auto setting the scenery shows the clock's time of day (as a second TimeOfDay applies it).
        [Fact]
        public void TimeOfDayFollowsTheClockOnAuto()
        {
            // The time is read before the level starts and again afterwards, because the minute
            // may change while the level loads.
            var before = DateTime.Now;
            StartLevel(GameMode.Campaign, 1, scene: root =>
            {
                // A TimeOfDay object with Stars is added to the scene by the callback, its unset
                // references filled with blank objects.
                var timeOfDay = Add<TimeOfDay>(root, "TimeOfDay");
                timeOfDay.Stars = Add<Stars>(timeOfDay.gameObject, "Stars", typeof(RectTransform));
                StandIn.FillPlaceholders(timeOfDay);
                StandIn.FillPlaceholders(timeOfDay.Stars);
            });
            Assert.Equal(TimeOfDaySettings.Auto, Game.Settings.TimeOfDay);

            var shown = Object.FindObjectsOfType<TimeOfDay>().Single();
            // A disabled copy serves as a clock: ApplyTime takes minutes since midnight, e.g.
            // 14:30 gives 14 * 60 + 30 = 870, and the copy's four colours are joined into one
            // string.
            var clock = (TimeOfDay)Object.Instantiate(shown);
            clock.Enabled = false;
            Func<DateTime, string> colours = time =>
            {
                clock.ApplyTime(time.Hour * 60 + time.Minute);
                return string.Join(" ", clock.Water.color, clock.Sky.color, clock.TopPanel.color, clock.TopPanelLevel.color);
            };
            var expected = new[] { colours(before), colours(DateTime.Now) };
            // The shown scenery must match the colours for either sampled time.
            Assert.Contains(string.Join(" ", shown.Water.color, shown.Sky.color, shown.TopPanel.color, shown.TopPanelLevel.color), expected);
        }

        #region The Level scene

        // Starts the game past its demo and opens a level as the Levels and Mode scenes do.
        private void StartLevel(GameMode mode, int level, Action<GameProgress> progress = null, Action<GameObject> scene = null)
        {
            // One second lets the start scene settle before demo mode is switched off; the
            // progress callback then runs before the level is chosen and loaded.
            StartGame();
            StandIn.RunSeconds(1f);
            Game.Progress.DemoMode = false;
            if (progress != null)
                progress(Game.Progress);
            // Registered before loading, so this load and any later restart or reload of the Level
            // scene build it with the same callback.
            StandIn.SetSceneContent(Scene.Level, () => BuildLevelScene(scene));
            Game.GameMode = mode;
            Game.InitLevel(level);
            Game.LoadLevel();
            WaitForLevel();
        }

        // Taps through the loading screen's fact and closes a tip, until the level is active.
        private void WaitForLevel()
        {
            // While the loading screen shows its Continue control, a background tap dismisses it;
            // the wait ends only when the Level scene is active, the screen is hidden and a
            // LevelManager exists.
            var loadingScreen = (LoadingScreen)App.LoadingScreen;
            RunUntil(() =>
            {
                if (loadingScreen.Continue.IsActive())
                    loadingScreen.OnBackgroundClick();
                return App.Scenes.GetActiveScene() == Scene.Level && !loadingScreen.IsVisible && Game.LevelManager != null;
            });
            // Half a second lets a tip appear so it can be closed before the test acts.
            StandIn.RunSeconds(0.5f);
            CloseMessageBox();
        }

        /// <summary>
        /// Waits for the first submarine on screen; ActiveSubmarines may be null before the enemies
        /// start, hence both checks.
        /// </summary>
        private Submarine NextSubmarine()
        {
            RunUntil(() => Enemies.ActiveSubmarines != null && Enemies.ActiveSubmarines.Length > 0);
            return Enemies.ActiveSubmarines[0];
        }

        /// <summary>
        /// The lambda stores the first active rocket found, so the loop ends and returns it in the
        /// same pass.
        /// </summary>
        private Rocket NextRocket()
        {
            Rocket rocket = null;
            RunUntil(() => (rocket = Object.FindObjectsOfType<Rocket>().FirstOrDefault(r => r.Active)) != null);
            return rocket;
        }

        /// <summary>
        /// Presses Ok on the message box only if it is visible, then always runs half a second so
        /// the close takes effect.
        /// </summary>
        private void CloseMessageBox()
        {
            if (App.MessageBox.IsVisible)
                ((Component)App.MessageBox).gameObject.SendMessage("OnButtonClick", (int)MessageBoxButton.Ok);
            StandIn.RunSeconds(0.5f);
        }

        // The submarine comes in from its side of the screen: it is armed.
        private void Arm(Submarine submarine)
        {
            // A positive x velocity means the submarine moves right, so it came in from the left;
            // leaving that side's water trigger is what arms it.
            var side = submarine.GetComponent<Rigidbody2D>().velocity.x > 0 ? "WaterLeft" : "WaterRight";
            submarine.gameObject.SendMessage("OnTriggerExit2D", GameObject.Find(side).GetComponent<Collider2D>());
        }

        // Drops a bomb and lets it meet the submarine; returns the first box it leaves.
        private Reward DestroyWithBomb(Submarine submarine)
        {
            // Clicks the bomb button and takes the first active bomb; one frame after the hit the
            // box tied to this submarine exists and is active.
            Click("Buttons", "OnBombButtonClick", 0);
            var bomb = Object.FindObjectsOfType<Bomb>().First(b => b.Active);
            Meet(bomb, submarine);
            StandIn.RunFrame();
            return Object.FindObjectsOfType<Reward>().First(r => r.Submarine == submarine && r.Active);
        }

        // The submarine enters the screen from its side (armed), and each rocket it fires meets the ship.
        private void HitShipWithRocketsUntilDestroyed(Submarine submarine)
        {
            // Each pass delivers every active rocket to the ship and stops once the ship counts as
            // damaged; 60 is passed as RunUntil's second argument.
            Arm(submarine);
            RunUntil(() =>
            {
                foreach (var rocket in Object.FindObjectsOfType<Rocket>().Where(r => r.Active))
                    Meet(rocket, Ship);
                return Ship.Damaged;
            }, 60f);
        }

        // Two objects meet: the physics engine calls the trigger message on the first with the second's collider.
        private static void Meet(Component obj, Component other)
        {
            // Only the first object receives the message; the second must carry a Collider2D for
            // the call to pass one.
            obj.gameObject.SendMessage("OnTriggerEnter2D", other.GetComponent<Collider2D>());
        }

        private int GetStars(UnityFramework.Helpers.SecureNumber score, UnityFramework.Helpers.SecureNumber maxScore)
        {
            // Calls LevelManager's non-public instance GetStars on the current level with the
            // given score pair and returns its result as an int.
            return (int)typeof(LevelManager).GetMethod("GetStars", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Level, new object[] { score, maxScore });
        }

        // The Level scene's objects and the references the scene sets; other references get blank objects, as the
        // prefab files do. PrefabFactories comes first, as the scene's script execution order runs it before the ship
        // and the enemies, which read its factories in Awake.
        private static GameObject BuildLevelScene(Action<GameObject> more)
        {
            // The root stays inactive until every reference is set, so no component wakes early;
            // activating it at the end wakes them all.
            var root = new GameObject("Level");
            root.SetActive(false);
            Add<PrefabFactories>(root, "PrefabFactories");
            // Each of the three canvases is sized 1280 by 720.
            var units = Add<Canvas>(root, "Units Canvas");
            ((RectTransform)units.transform).sizeDelta = new Vector2(1280, 720);
            var background = Add<Canvas>(root, "Background Canvas");
            ((RectTransform)background.transform).sizeDelta = new Vector2(1280, 720);
            var controls = Add<Canvas>(root, "Level Canvas");
            ((RectTransform)controls.transform).sizeDelta = new Vector2(1280, 720);

            var colliders = Add<Colliders>(root, "Colliders");
            colliders.Canvas = units;
            StandIn.FillPlaceholders(colliders);
            Add<BoxCollider2D>(colliders.gameObject, "MegaBombLimit");

            var buttons = Add<Buttons>(root, "Buttons");
            buttons.Canvas = controls;
            // The mega bomb button gets a real image with a pulse effect before the remaining
            // references are filled, so these are not replaced by blank objects.
            buttons.MegaBombButtonImage = Add<Image>(buttons.gameObject, "MegaBombButton");
            buttons.MegaBombButtonImage.gameObject.AddComponent<Assets.Scripts.Effects.ImagePulseEffect>();
            StandIn.FillPlaceholders(buttons);

            // The ship is tagged Ship and has no gravity, so it stays on the water line; its
            // engine carries a particle system and its shield a ShieldParticleSystem.
            var shipObject = new GameObject("Ship") { tag = "Ship" };
            shipObject.transform.SetParent(units.transform, false);
            shipObject.AddComponent<RectTransform>();
            shipObject.AddComponent<Rigidbody2D>().gravityScale = 0;
            shipObject.AddComponent<BoxCollider2D>();
            var ship = shipObject.AddComponent<Ship>();
            ship.Canvas = units;
            ship.Buttons = buttons;
            ship.Engine = Add<ShipEngine>(shipObject, "Engine", typeof(ParticleSystem));
            ship.ShieldParticleSystem = Add<ParticleSystem>(shipObject, "Shield", typeof(ShieldParticleSystem));
            StandIn.FillPlaceholders(ship);

            var enemies = Add<LevelEnemies>(root, "Enemies");
            enemies.Canvas = units;

            var fishes = Add<FishesManager>(root, "Fishes");
            fishes.BackgroundCanvas = background;

            // LevelManager is added after the ship and the enemies so it can be handed both, plus
            // a bombs bar on the controls canvas.
            var level = Add<LevelManager>(root, "LevelManager");
            level.Canvas = controls;
            level.Ship = ship;
            level.Enemies = enemies;
            level.BombsBar = Add<BombsBar>(controls.gameObject, "BombsBar");
            StandIn.FillPlaceholders(level);

            Add<PauseButton>(controls.gameObject, "PauseButton");
            // A test's callback may add more objects while the root is still inactive.
            if (more != null)
                more(root);
            root.SetActive(true);
            return root;
        }

        /// <summary>
        /// Creates a named child of the parent holding the extra component types first and then T,
        /// and returns the T.
        /// </summary>
        private static T Add<T>(GameObject parent, string name, params Type[] with) where T : Component
        {
            return (T)Add(parent, name, typeof(T), with);
        }

        private static Component Add(GameObject parent, string name, Type type, params Type[] with)
        {
            // The extra components are added before the main one, so the main one finds them on
            // its object.
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            foreach (var other in with)
                AddComponent(child, other);
            return AddComponent(child, type);
        }

        private static Component AddComponent(GameObject gameObject, Type type)
        {
            // Picks GameObject's parameterless generic AddComponent, closes it over the given type
            // and calls it on the object.
            return (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type)
                .Invoke(gameObject, null);
        }

        #endregion
    }
}
