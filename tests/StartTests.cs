/*
 * Covers application start-up and core services: the start scene, the back key, saving progress
 * with its retries, the loading screen, the log viewer, audio settings and tips. Each test starts
 * the game under the GameTest harness, drives it with key presses, button clicks and direct calls,
 * and advances simulated time with StandIn. It then checks dialogs, the files under the data path
 * and the quit flag. BlockProgressFile makes progress writes fail until the test removes the
 * folder it puts in their place.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.AppServices;
using UnityEngine;
using UnityFramework;
using UnityFramework.API;
using Xunit;

namespace SeaBattle.Tests
{
    /// <summary>
    /// The application: start, back key, saving, loading screen, log, sound and tips (J1, J3-J8).
    /// </summary>
    public class StartTests : GameTest
    {
        /// <summary>
        /// Casts to the concrete MessageBox so the tests can read its Message text.
        /// </summary>
        private MessageBox Box { get { return (MessageBox)App.MessageBox; } }

        [Fact]
        public void StartLoadsTheStartSceneAndReadsItsFilesBackOnTheNextRun()
        {
            // A local network counts as online, so Google Play signs in at start.
            Environment.SetEnvironmentVariable("SEABATTLE_INTERNET", "ReachableViaLocalAreaNetwork");
            StartGame();

            Assert.StartsWith(DataPath, FilesStorage.RootDataPath);
            Assert.Equal(Scene.Intro, App.Scenes.GetActiveScene());
            Assert.False(App.LoadingScreen.IsVisible);
            Assert.True(App.AudioSources.Get(Music.Intro).isPlaying);
            Assert.True(App.GooglePlay.IsAuthenticated());
            Assert.True(App.Analytics.FirstRun);
            Assert.True(Game.Progress.DemoMode);
            // A first run leaves exactly three files in the data folder.
            Assert.Equal(3, Directory.GetFiles(FilesStorage.RootDataPath).Length);
            Assert.Empty(Errors);

            // On the second run the files are read back: FirstRun turns false while demo mode
            // stays on.
            RestartGame();
            Assert.False(App.Analytics.FirstRun);
            Assert.True(Game.Progress.DemoMode);
            Assert.Empty(Errors);
        }

        [Fact]
        public void BackKeyClosesTheTopDialogOrAsksToQuit()
        {
            StartGame();

            // With no dialog open, Escape asks whether to quit; a second Escape closes that box
            // without quitting.
            PressKey(KeyCode.Escape);
            Assert.True(Box.IsVisible);
            Assert.Equal(ResourceStrings.QuitConfirmation.English, Box.Message.text);
            PressKey(KeyCode.Escape);
            Assert.False(Box.IsVisible);
            Assert.False(StandIn.QuitRequested);

            // No keeps the game running; Yes requests quit and records a session stop hit in
            // analytics.
            PressKey(KeyCode.Escape);
            Click("MessageBox(Clone)", "OnButtonClick", (int)MessageBoxButton.No);
            Assert.False(StandIn.QuitRequested);

            PressKey(KeyCode.Escape);
            Click("MessageBox(Clone)", "OnButtonClick", (int)MessageBoxButton.Yes);
            Assert.True(StandIn.QuitRequested);
            Assert.Contains(App.GoogleAnalyticsV4.StandInHits, hit => hit.Kind == "session" && hit.Value == "stop");
        }

        [Fact]
        public void FailedProgressSaveIsRetriedAfterFiveSeconds()
        {
            StartGame();
            // Every progress write fails while the folder sits in the file's place.
            var file = BlockProgressFile();

            Assert.False(Game.Progress.Save());
            // Once the folder is removed the retry succeeds, but not within 4 seconds, only by 6,
            // which puts the retry about five seconds after the failure.
            Directory.Delete(file);
            StandIn.RunSeconds(4f);
            Assert.False(File.Exists(file));
            StandIn.RunSeconds(2f);
            Assert.True(File.Exists(file));
            Assert.False(Box.IsVisible);
        }

        [Fact]
        public void RepeatedSaveFailuresShowTheDataAccessErrorAndQuit()
        {
            StartGame();
            BlockProgressFile();

            // Twelve failed saves in a row end in the data access error, and OK quits the game.
            for (var attempt = 0; attempt < 12; attempt++)
            {
                Game.Progress.Save();
            }
            StandIn.RunSeconds(1f);

            Assert.True(Box.IsVisible);
            Assert.Equal(ResourceStrings.DataAccessError.English, Box.Message.text);
            Click("MessageBox(Clone)", "OnButtonClick", (int)MessageBoxButton.Ok);
            Assert.True(StandIn.QuitRequested);
        }

        [Fact]
        public void LoadingScreenShowsEachFactOnceAndWaitsForATap()
        {
            StartGame();
            var screen = (LoadingScreen)App.LoadingScreen;
            // The line count of Facts.txt gives the number of facts; showing the screen that many
            // times must give a different text each time.
            var facts = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "Facts.txt")).Length;
            var shown = new System.Collections.Generic.HashSet<string>();

            for (var i = 0; i < facts; i++)
            {
                screen.Show(true);
                Assert.True(shown.Add(screen.Facts.text));
            }
            // Hide does not close a screen that shows a fact: after a second it is still visible,
            // with Continue offered.
            screen.Hide();
            StandIn.RunSeconds(1f);
            Assert.True(screen.IsVisible);
            Assert.True(screen.Continue.gameObject.activeSelf);

            // Only a tap on the background closes it.
            screen.OnBackgroundClick();
            StandIn.RunSeconds(1f);
            Assert.False(screen.IsVisible);

            // With every fact used, the next one repeats a fact already shown.
            screen.Show(true);
            Assert.Contains(screen.Facts.text, shown);
        }

        [Fact]
        public void LogViewerKeepsTheLastFiftyLinesAndItsButtonsHideAndClearIt()
        {
            StartGame();
            var viewer = (LogViewer)App.LogViewer;
            for (var i = 0; i < 60; i++)
            {
                Log.Message("line {0}", i);
            }

            viewer.Show();
            var lines = viewer.TextLines.text.Split(Environment.NewLine);
            Assert.Equal(50, lines.Length);
            Assert.Equal("[MSG] line 59", lines.Last());
            Assert.Contains("[MSG] line 59", Log.GetLog());

            // Button 1 clears the text; button 0 hides the viewer.
            viewer.OnButtonClick(1);
            Assert.Equal(string.Empty, viewer.TextLines.text);
            viewer.OnButtonClick(0);
            Assert.False(viewer.Viewer.activeSelf);
        }

        [Fact]
        public void MusicAndSoundFollowTheSettings()
        {
            StartGame();
            var intro = App.AudioSources.Get(Music.Intro);
            var click = App.AudioSources.Get(Sound.ButtonClick);

            // Music follows its setting within 2 simulated seconds, while the sound setting
            // applies at once to the next Play.
            Game.Settings.Music = false;
            StandIn.RunSeconds(2f);
            Assert.False(intro.isPlaying);
            Game.Settings.Music = true;
            StandIn.RunSeconds(2f);
            Assert.True(intro.isPlaying);

            Game.Settings.Sound = false;
            App.SoundManager.Play(Sound.ButtonClick);
            Assert.False(click.isPlaying);
            Game.Settings.Sound = true;
            App.SoundManager.Play(Sound.ButtonClick);
            Assert.True(click.isPlaying);
        }

        [Fact]
        public void TipIsShownOnceAndNeverOnceSuppressed()
        {
            StartGame();
            var closed = 0;

            // The tip box opens after a delay, and the callback runs only when it is closed.
            App.Tips.ShowTip(TipId.GetStars, () => closed++);
            StandIn.RunSeconds(1f);
            Assert.True(Box.IsVisible);
            Assert.Equal(0, closed);
            Click("MessageBox(Clone)", "OnButtonClick", (int)MessageBoxButton.Ok);
            Assert.Equal(1, closed);
            Assert.True(Game.Progress.IsTipShown(TipId.GetStars));

            // An already shown tip skips the box and calls back at once, and so does a suppressed
            // one.
            App.Tips.ShowTip(TipId.GetStars, () => closed++);
            Assert.Equal(2, closed);
            App.Tips.SuppressTip(TipId.RewardStars);
            App.Tips.ShowTip(TipId.RewardStars, () => closed++);
            Assert.Equal(3, closed);
            StandIn.RunSeconds(1f);
            Assert.False(Box.IsVisible);
        }

        /// <summary>
        /// Puts a folder where the progress file goes, so that writing it fails.
        /// </summary>
        private static string BlockProgressFile()
        {
            // The file is deleted so a folder can take its path; the path is returned so the test
            // can remove the folder later.
            var file = Path.Combine(FilesStorage.RootDataPath, "bc57a95a");
            File.Delete(file);
            Directory.CreateDirectory(file);
            return file;
        }
    }
}
