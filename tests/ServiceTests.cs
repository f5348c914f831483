using System;
using System.IO;
using System.Linq;
using System.Text;
using Assets.Scripts;
using Assets.Scripts.Effects;
using Assets.Scripts.Scenes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SeaBattle.Tests
{
    /// <summary>
    /// Services: the store (J30), the free star (J31), ads (J32), GDPR consent (J33), Google Play (J34).
    /// </summary>
    public class ServiceTests : GameTest
    {
        [Fact]
        public void StoreBuysStarsAndPartsOnlyWhenPaid()
        {
            // The store only reacts online, so connectivity is set before the game starts.
            Online();
            StartGame();
            // The icon is assigned while the object is still inactive, so it already exists when
            // the button first runs.
            SceneObject<StoreButton>("StoreButton", b => b.Icon = PulsingIcon(b.gameObject));

            Click("StoreButton", "OnClick");
            Assert.True(App.StoreDialog.IsVisible);
            Assert.Equal("20", GameObject.Find("Stars20").GetComponent<StoreItem>().InfoText.text);

            // Magnet is not forced available yet, so the true after the restart below can only
            // come from a purchase.
            Assert.False(Game.Progress.IsPartAvailabilityForced(UpgradePartTypeId.Magnet));
            Click("Stars20", "OnClick");
            Assert.Equal(0, Game.Progress.Stars);
            Assert.False(App.MessageBox.IsVisible);

            UnityEngine.Purchasing.StandInStore.Paid = true;
            Click("Stars20", "OnClick");
            Click("ButtonUpgrades", "OnClick");
            // The first UnlockAll purchase goes through with no error and no message; clicking it
            // a second time brings up the store purchase error.
            Click("UnlockAll", "OnClick");
            Assert.Empty(Errors);
            Assert.False(App.MessageBox.IsVisible);
            Click("UnlockAll", "OnClick");
            Assert.True(App.MessageBox.IsVisible);
            Assert.Equal(ResourceStrings.StorePurchaseError.English, ((Assets.Scripts.AppServices.MessageBox)App.MessageBox).Message.text);

            // After a fresh run both paid purchases are still there: the 20 stars and the forced
            // Magnet.
            RestartGame();
            Assert.Equal(20, Game.Progress.Stars);
            Assert.True(Game.Progress.IsPartAvailabilityForced(UpgradePartTypeId.Magnet));
        }

        // The connection comes back while the game runs: the store button and Google Play hear of it within frames.
        [Fact]
        public void ConnectionBackIsNoticedWithinFrames()
        {
            StartGame();
            var store = SceneObject<StoreButton>("StoreButton", b => b.Icon = PulsingIcon(b.gameObject));
            // Started offline, the icon does not pulse and Google Play is not signed in.
            Assert.False(store.Icon.GetComponent<ImagePulseEffect>().enabled);
            Assert.False(App.GooglePlay.IsAuthenticated());

            Online();
            // A tenth of a simulated second is enough for both the button and Google Play to
            // react.
            StandIn.RunSeconds(0.1f);
            Assert.True(store.Icon.GetComponent<ImagePulseEffect>().enabled);
            Assert.True(App.GooglePlay.IsAuthenticated());
            Click("StoreButton", "OnClick");
            Assert.True(App.StoreDialog.IsVisible);
        }

        [Fact]
        public void RewardedVideoGivesAFreeStarThenCountsDownToTheNext()
        {
            Online();
            StartGame();
            // The offer waits a minute after the session starts: this session began two minutes ago.
            App.Analytics.GetCurrentSession().TimeStamp = DateTime.Now.AddMinutes(-2).ToString("g");
            // The button's icons and hint text are wired before it activates, and the hint text
            // gets its own pulse effect.
            var button = SceneObject<GetStarsButton>("GetStarsButton", b =>
            {
                b.Icon = PulsingIcon(b.gameObject);
                b.LoadingIcon = Child<Image>(b.gameObject, "LoadingIcon");
                b.NoInternetIcon = Child<Image>(b.gameObject, "NoInternetIcon");
                b.HintText = Child<Text>(b.gameObject, "HintText");
                b.HintText.gameObject.AddComponent<TextPulseEffect>();
            });
            // Simulated time passes so the button can update before it is clicked.
            StandIn.RunSeconds(1.5f);

            Click("GetStarsButton", "OnClick");
            Assert.True(App.MessageBox.IsVisible);
            // Confirming the offer with OK grants exactly one star.
            Click("MessageBox(Clone)", "OnButtonClick", (int)UnityFramework.API.MessageBoxButton.Ok);

            Assert.Equal(1, Game.Progress.Stars);
            // The next free star is about half an hour away: a wait of 29 minutes and some seconds
            // falls in the 29 to 30 range and shows in the hint as "29m:".
            var wait = App.AdManager.GetStarsRewardRemainingTime() - DateTime.Now;
            Assert.InRange(wait.TotalMinutes, 29, 30);
            Assert.StartsWith("29m:", button.HintText.text);
            Assert.Empty(Errors);

            // The earned star is saved and survives the restart.
            RestartGame();
            Assert.Equal(1, Game.Progress.Stars);
        }

        [Fact]
        public void InterstitialAfterCompletedLevelsAndBannerOnLevels()
        {
            Online();
            StartGame();
            // Twenty levels are marked done with three stars, then level 21 is started.
            for (var level = 1; level <= 20; level++)
                Game.Progress.Levels.Add(new LevelProgressInfo { Level = level, Stars = 3 });
            Game.InitLevel(21);
            StandIn.RunSeconds(0.5f);

            // After two completions the banner shows on scene 3, but no interstitial has been
            // shown yet.
            CompleteLevel();
            CompleteLevel();
            LoadScene(3);
            Assert.True(AppodealAds.Unity.Api.StandInAppodeal.BannerViewShown);
            Assert.Equal(0, AppodealAds.Unity.Api.StandInAppodeal.InterstitialsShown);

            // Scene 2 hides the banner again.
            LoadScene(2);
            Assert.False(AppodealAds.Unity.Api.StandInAppodeal.BannerViewShown);

            // The third completion brings the first interstitial.
            CompleteLevel();
            LoadScene(3);
            Assert.Equal(1, AppodealAds.Unity.Api.StandInAppodeal.InterstitialsShown);
            Assert.Empty(Errors);

            // The ad configuration lost after five sessions: the default thresholds again.
            for (var run = 0; run < 4; run++)
                RestartGame();
            // The data file is deleted before the next start, so that start has to go without it.
            File.Delete(Path.Combine(DataPath, "data", "c5dac968"));
            RestartGame();
            Game.InitLevel(24);
            CompleteLevel();
            CompleteLevel();
            LoadScene(3);
            Assert.Equal(0, AppodealAds.Unity.Api.StandInAppodeal.InterstitialsShown);
            CompleteLevel();
            LoadScene(3);
            Assert.Equal(1, AppodealAds.Unity.Api.StandInAppodeal.InterstitialsShown);
        }

        [Fact]
        public void EuCountryAsksConsentAndTheNextStartGivesItToAds()
        {
            Online();
            // A local web server answers the country lookup with a German location; it is disposed
            // once CountryInfo is filled in.
            using (var web = new WebServer())
            {
                web.Files["/json"] = Encoding.UTF8.GetBytes("{\"status\":\"success\",\"country\":\"Germany\",\"countryCode\":\"DE\"}");
                StartGame();
                RunUntilAnswered(() => Assets.Scripts.Helpers.CountryDetector.CountryInfo != null);
            }
            // Five completed levels, then simulated time lets the game settle.
            for (var level = 1; level <= 5; level++)
                Game.Progress.Levels.Add(new LevelProgressInfo { Level = level, Stars = 3 });
            StandIn.RunSeconds(0.5f);

            // Scene 5 shows the consent dialog for the detected EU country.
            LoadScene(5);
            Assert.True(App.GdprConsentDialog.IsVisible);
            Click("GdprConsentDialog(Clone)", "OnButtonClick", (int)UnityFramework.API.MessageBoxButton.Yes);
            Assert.False(App.GdprConsentDialog.IsVisible);
            // Consent accepted in this session has not yet reached the ad SDK.
            Assert.False(AppodealAds.Unity.Api.StandInAppodeal.HasConsent);

            // Only on the next start is the saved consent passed to Appodeal.
            RestartGame();
            Assert.True(AppodealAds.Unity.Api.StandInAppodeal.HasConsent);
            Assert.Empty(Errors);
        }

        [Fact]
        public void GooglePlaySignsInOutAndShowsScoresAndRank()
        {
            Online();
            StartGame();
            // An online start signs in to Google Play on its own.
            Assert.True(App.GooglePlay.IsAuthenticated());
            StandIn.RunSeconds(0.5f);
            Game.InitLevel(1);
            CompleteLevel();
            // A failed Survival run that earned 70 points posts 70 to the leaderboard, and
            // LoadScores reads that value back.
            Game.GameMode = UnityFramework.GameMode.Survival;
            Game.CompleteLevel(LevelProgressAction.Failed, new LevelProgressData { EarnedScore = new UnityFramework.Helpers.SecureNumber(70) });
            StandIn.RunSeconds(2f);
            long survival = 0;
            App.GooglePlay.LoadScores(Game.GetLeaderboardScoreId(), GooglePlayGames.BasicApi.LeaderboardStart.TopScores, 1,
                GooglePlayGames.BasicApi.LeaderboardCollection.Public, GooglePlayGames.BasicApi.LeaderboardTimeSpan.AllTime, d => survival = d.PlayerScore.value);
            Assert.Equal(70, survival);
            // Campaign mode is restored so that the rank and the leaderboard below use the
            // campaign scores.
            Game.GameMode = UnityFramework.GameMode.Campaign;

            // Rank, SignInButton and LeaderboardButton are built with their child images and text
            // before they activate.
            var rank = SceneObject<Rank>("Rank", r =>
            {
                r.Text = Child<Text>(r.gameObject, "Text");
                r.Image = Child<Image>(r.gameObject, "Image");
                r.ProgressImage = Child<Image>(r.gameObject, "ProgressImage");
            });
            SceneObject<SignInButton>("SignInButton", b => b.Icon = Child<Image>(b.gameObject, "Icon"));
            SceneObject<LeaderboardButton>("LeaderboardButton", b => b.Icon = Child<Image>(b.gameObject, "Icon"));
            Assert.Equal("1", rank.Text.text);
            Assert.Equal(1, Game.Progress.Rank);

            Click("LeaderboardButton", "OnClick");
            Assert.True(App.LeaderboardDialog.IsVisible);
            // The top entry is the local player, holding the 100 points of the completed campaign
            // level.
            var top = App.LeaderboardDialog.ScoreData[0];
            Assert.Equal(App.GooglePlay.GetLocalUser().userName, top.PlayerText.text);
            Assert.Equal("100", top.ScoreText.text);
            // Moving the mode slider to 0 and raising OnModeChanged still shows 100.
            App.LeaderboardDialog.ModeSlider.value = 0f;
            Click("LeaderboardDialog(Clone)", "OnModeChanged");
            Assert.Equal("100", top.ScoreText.text);
            Click("LeaderboardDialog(Clone)", "OnCloseButtonClick");

            // While signed in, the sign-in button signs out, and the rank text is hidden.
            Click("SignInButton", "OnClick");
            Assert.False(App.GooglePlay.IsAuthenticated());
            Assert.False(rank.Text.gameObject.activeSelf);
            // The leaderboard button, pressed while signed out, asks to sign in; Yes signs back in
            // and the rank returns.
            Click("LeaderboardButton", "OnClick");
            Click("MessageBox(Clone)", "OnButtonClick", (int)UnityFramework.API.MessageBoxButton.Yes);
            Assert.True(App.GooglePlay.IsAuthenticated());
            Assert.Equal("1", rank.Text.text);

            // Sign out, then try to sign in again with the internet variable set to NotReachable:
            // the sign-in fails and a message box appears.
            Click("SignInButton", "OnClick");
            Environment.SetEnvironmentVariable("SEABATTLE_INTERNET", "NotReachable");
            Click("SignInButton", "OnClick");
            Assert.False(App.GooglePlay.IsAuthenticated());
            Assert.True(App.MessageBox.IsVisible);
            Assert.Empty(Errors);
        }

        [Fact]
        public void FreeStarDelayShrinksWhenPastSessionsTookEveryOffer()
        {
            // No Online() is needed here, because the test calls AdManager directly.
            StartGame();
            // Five sessions in a row, each of them taking the offered free star.
            for (var session = 1; session <= 5; session++)
            {
                App.AdManager.StarsRewardSuggested();
                App.AdManager.StarsRewardObtained();
                RestartGame();
            }

            // The half-hour wait shrinks to between 3 and 5 minutes.
            var wait = App.AdManager.GetStarsRewardRemainingTime() - DateTime.Now;
            Assert.InRange(wait.TotalMinutes, 3, 5);
        }

        /// <summary>
        /// Completes the current level with 3 stars and 100 points, then runs frames until the log
        /// holds one more "Loading scene Upgrades completed" than before, so that an earlier load
        /// is not counted.
        /// </summary>
        private void CompleteLevel()
        {
            var loads = Messages.Count(m => m == "Loading scene Upgrades completed");
            Game.CompleteLevel(LevelProgressAction.Completed, new LevelProgressData { LevelStars = 3, EarnedStars = 3, LevelScore = new UnityFramework.Helpers.SecureNumber(100), EarnedScore = new UnityFramework.Helpers.SecureNumber(100) });
            RunUntil(() => Messages.Count(m => m == "Loading scene Upgrades completed") > loads);
        }

        // A scene object as the scene file gives it: its fields set before it comes alive.
        private static T SceneObject<T>(string name, Action<T> setup) where T : Component
        {
            var gameObject = new GameObject(name);
            // The object stays inactive so that setup runs before Unity calls the component's
            // Awake and OnEnable.
            gameObject.SetActive(false);
            var component = gameObject.AddComponent<T>();
            setup(component);
            gameObject.SetActive(true);
            // One frame lets the newly activated component run its Start.
            StandIn.RunFrame();
            return component;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            // Passing false keeps the child's local transform as it is instead of preserving its
            // world position.
            child.transform.SetParent(parent.transform, false);
            return child.AddComponent<T>();
        }

        private static Image PulsingIcon(GameObject parent)
        {
            // An "Icon" child image carrying the ImagePulseEffect whose enabled flag the tests
            // read.
            var icon = Child<Image>(parent, "Icon");
            icon.gameObject.AddComponent<ImagePulseEffect>();
            return icon;
        }
    }
}
