/*
 * Starts the game, or restarts it on the same data folder, and checks what it reports: analytics
 * sessions and version runs, the share text, issue feedback downloaded from the local WebServer,
 * the new-version check and the file storage report. Results are read from the hits recorded by
 * App.GoogleAnalyticsV4, from the logged Messages, from the last opened address and from saved
 * progress. Tests that download open a WebServer and call Online before the run that makes the
 * requests, so that run sees both the internet flag and the web base. RunUntilAnswered then gives
 * those requests real time to finish.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Scripts;
using Assets.Scripts.AppServices;
using Assets.Scripts.Effects;
using Assets.Scripts.Helpers;
using Assets.Scripts.Scenes;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.API;
using Xunit;

namespace SeaBattle.Tests
{
    /// <summary>
    /// J35-J39: analytics, share, issue feedback, new version, file storage checker.
    /// </summary>
    public class AnalyticsTests : GameTest
    {
        /// <summary>
        /// Name of the analytics data file in FilesStorage; it is read and rewritten with
        /// FilePassword so the data looks as if an older version wrote it.
        /// </summary>
        private const string AnalyticsFile = "324c61f3";
        private const string FilePassword = "FILE_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// Path and query the game requests for a download; WebServer keys Files by path and query,
        /// so appending a file id selects the body that is served.
        /// </summary>
        private const string DownloadPath = "/uc?export=download&id=";
        private const string IssueFeedbackFileId = "ISSUE_FEEDBACK_FILE_ID";
        private const string NewVersionFileId = "NEW_VERSION_FILE_ID";

        /// <summary>
        /// A new array on each read, so each assertion searches the hits recorded up to that
        /// moment.
        /// </summary>
        private GoogleAnalyticsV4.StandInHit[] Hits
        {
            get { return App.GoogleAnalyticsV4.StandInHits.ToArray(); }
        }

        // J35
        [Fact]
        public void AnalyticsSessionsFirstRunAndVersionRun()
        {
            StartGame();
            Assert.True(App.Analytics.FirstRun);
            Assert.True(App.Analytics.FirstVersionRun);
            // One session on the first run; each restart adds one, giving 2 and then 3 below.
            Assert.Single(App.Analytics.GetSessions());
            Assert.Contains(Hits, h => h.Kind == "session" && h.Value == "start");
            Assert.Contains(Hits, h => h.Kind == "event" && h.Value == "Scene Start" && h.Action == "Loading time");
            // Kept to show that the installation id is read back from saved data after a restart.
            var installationId = App.Analytics.GetInstallationId();

            RestartGame();
            Assert.False(App.Analytics.FirstRun);
            Assert.False(App.Analytics.FirstVersionRun);
            Assert.Equal(2, App.Analytics.GetSessions().Count);
            Assert.Equal(installationId, App.Analytics.GetInstallationId());

            // The data file was last written by an older version of the game.
            string json;
            using (var reader = new StreamReader(FilesStorage.ReadFile(AnalyticsFile, FilePassword)))
                json = reader.ReadToEnd();
            // Only the exact JSON form with no spaces is replaced; if the data were written
            // differently, nothing would change and the FirstVersionRun check below would fail.
            json = json.Replace("\"Version\":\"" + UnityEngine.Application.version + "\"", "\"Version\":\"1.2\"");
            // Written back with the same password so the next run can read it as its own data.
            FilesStorage.WriteFile(AnalyticsFile, new MemoryStream(Encoding.UTF8.GetBytes(json)), FilePassword);

            RestartGame();
            Assert.False(App.Analytics.FirstRun);
            Assert.True(App.Analytics.FirstVersionRun);
            Assert.Equal(new Version(1, 2), App.Analytics.FirstVersionRunFrom);
            Assert.Equal(3, App.Analytics.GetSessions().Count);
        }

        // J36
        [Fact]
        public void ShareButtonSharesTheLocalisedTitleSubjectAndText()
        {
            StartGame();
            // Added after start-up as a root object, so Click can find it by its name.
            new GameObject("ShareButton").AddComponent<ShareButton>();

            Click("ShareButton", "OnClick");

            // The share text is matched as a prefix only; the logged text goes on past it.
            Assert.Contains("Share: title 'Sea Battle', subject 'Try Sea Battle!', text 'Drop bombs on submarines", string.Join("\n", Messages));
            Assert.StartsWith("mailto:?subject=Try%20Sea%20Battle%21&body=Drop%20bombs%20on%20submarines", StandIn.LastOpenedUrl);
            // The store address is expected in escaped form inside the mailto address.
            Assert.Contains(Uri.EscapeDataString("https://play.google.com/store/apps/details?id=com.teltanor.seabattle.game"), StandIn.LastOpenedUrl);
        }

        // J37
        [Fact]
        public void IssueFeedbackForThisInstallationIsAppliedOnceOnTheMenuScene()
        {
            StartGame();
            // Saved with DemoMode off so the restarted run loads progress that is not in demo
            // mode.
            Game.Progress.DemoMode = false;
            Game.Progress.Save();
            var installationId = App.Analytics.GetInstallationId();
            var stars = Game.Progress.Stars;

            var container = new IssueFeedbacksContainer();
            container.Feedbacks.Add(Feedback("F1", installationId, "Sorry! Here are your stars.", IssueFeedbackActionId.Stars, "25"));
            // The same installation id in upper case; F2 is expected to be handled as well, so the
            // id match ignores case.
            container.Feedbacks.Add(Feedback("F2", installationId.ToUpperInvariant(), null, IssueFeedbackActionId.Levels, "4"));
            // A random id matches no installation here, so F3 must stay unhandled and its 1000
            // stars are never granted.
            container.Feedbacks.Add(Feedback("F3", Guid.NewGuid().ToString("N"), null, IssueFeedbackActionId.Stars, "1000"));
            using (var server = new WebServer())
            {
                // IssueFeedbacksContainer.Save gives the bytes returned for the issue feedback
                // file request.
                server.Files[DownloadPath + IssueFeedbackFileId] = IssueFeedbacksContainer.Save(container);
                Online();

                // The restart makes the feedback check run again, now with the internet flag and
                // the web base set.
                RestartGame();
                // Reads the manager's private _checked flag; the download is real HTTP, hence the
                // wall-clock wait.
                RunUntilAnswered(() => FeedbackChecked());
                StandIn.RunSeconds(0.5f);
                // The feedback is applied on the Mode scene, so that scene is loaded before
                // waiting for the message box.
                LoadScene(Scene.Mode);
                RunUntil(() => App.MessageBox.IsVisible);
                Assert.Equal("Sorry! Here are your stars.", ((MessageBox)App.MessageBox).Message.text);
                Click("MessageBox(Clone)", "OnButtonClick", (int)MessageBoxButton.Ok);

                // F1 added 25 stars; F2's levels action left 4 levels with level 4 as the current
                // one.
                Assert.Equal(stars + 25, Game.Progress.Stars);
                Assert.Equal(4, Game.Progress.Levels.Count);
                Assert.Equal(4, Game.Progress.CurrentLevel);
                Assert.True(Game.Progress.IsFeedbackHandled("F1"));
                Assert.True(Game.Progress.IsFeedbackHandled("F2"));
                Assert.False(Game.Progress.IsFeedbackHandled("F3"));

                // Handled feedbacks were saved: the next run does not apply them again.
                RestartGame();
                RunUntilAnswered(() => FeedbackChecked());
                StandIn.RunSeconds(0.5f);
                LoadScene(Scene.Mode);
                // Three seconds of frames would give a box time to appear; none must, and progress
                // must stay as it was.
                StandIn.RunSeconds(3f);
                Assert.False(App.MessageBox.IsVisible);
                Assert.Equal(stars + 25, Game.Progress.Stars);
                Assert.Equal(4, Game.Progress.CurrentLevel);
            }
        }

        // J37: a failed download is reported to analytics.
        [Fact]
        public void FailedIssueFeedbackDownloadIsReported()
        {
            // The server has no Files, so every request gets a 404 with an empty body.
            using (var server = new WebServer())
            {
                // Set before StartGame so the very first run already tries the download.
                Online();
                StartGame();
                var category = "Issue feedback action [" + App.Analytics.GetInstallationId() + "]";

                RunUntilAnswered(() => Hits.Any(h => h.Value == category));

                var hit = Hits.First(h => h.Value == category);
                // With nothing downloaded, the hit's action is "(empty)" and its label carries the
                // HTTP status line.
                Assert.Equal("(empty)", hit.Action);
                Assert.StartsWith("Unable to get the data: HTTP/", hit.Label);
                Assert.Contains("404", hit.Label);
            }
        }

        // J38
        [Fact]
        public void NewerVersionSetsNewVersionAvailableAndSettingsButtonPulses()
        {
            using (var server = new WebServer())
            {
                var current = new Version(UnityEngine.Application.version);
                // Serves the current version with the minor number raised by one: for 1.14 the
                // body is "1.15".
                server.Files[DownloadPath + NewVersionFileId] = Encoding.UTF8.GetBytes(current.Major + "." + (current.Minor + 1));
                Online();

                StartGame();
                RunUntilAnswered(() => App.NewVersionAvailable);
                StandIn.RunSeconds(0.5f);

                LoadScene(Scene.Mode);
                // The settings button is built by hand: an Icon child with an Image and a disabled
                // ImagePulseEffect, wired through button.Icon.
                var button = new GameObject("SettingsButton").AddComponent<SettingsButton>();
                var icon = new GameObject("Icon");
                icon.transform.SetParent(button.transform, false);
                icon.AddComponent<Image>();
                var pulse = icon.AddComponent<ImagePulseEffect>();
                pulse.enabled = false;
                button.Icon = icon.GetComponent<Image>();
                // One frame lets the new button come alive and, with NewVersionAvailable set,
                // enable the pulse.
                StandIn.RunFrame();

                Assert.True(pulse.enabled);
            }
        }

        // J39
        [Fact]
        public void FileStorageCheckerReportsTheDataFolders()
        {
            StartGame();

            // Both report categories carry this device id in brackets.
            var deviceId = SystemInfo.deviceUniqueIdentifier;
            var mapping = "File Storage Checker [" + deviceId + "] MAPPING";
            var permissions = "File Storage Checker [" + deviceId + "] PERMISSIONS";
            Assert.Contains(Hits, h => h.Value == mapping && h.Action == "UnityPersistentDataPath" && h.Label == DataPath);
            // The Android files folder is not available on this platform: its mapping reports a
            // PlatformNotSupportedException and its permissions report "Directory not available".
            Assert.Contains(Hits, h => h.Value == mapping && h.Action == "AndroidGetFilesDir" && h.Label.StartsWith("Error: PlatformNotSupportedException"));
            Assert.Contains(Hits, h => h.Value == permissions && h.Action == "UnityPersistentDataPath" && h.Label == "RW(True);CS(True);RWS(True)");
            Assert.Contains(Hits, h => h.Value == permissions && h.Action == "AndroidGetFilesDir" && h.Label == "Directory not available");
            Assert.DoesNotContain(Hits, h => h.Value.Contains("EXCEPTION"));

            // The data folder moved while the game runs: reported at the next scene load.
            StandIn.RunSeconds(0.5f);
            // The new folder lies inside DataPath, so the recursive delete in Dispose removes it
            // too.
            var moved = Path.Combine(DataPath, "moved");
            // Changing SEABATTLE_DATA_PATH moves the data path the game sees; the next scene load
            // reports the new path under the mapping category with " EXCEPTION" appended.
            Environment.SetEnvironmentVariable("SEABATTLE_DATA_PATH", moved);
            LoadScene(Scene.Mode);
            Assert.Contains(Hits, h => h.Value.StartsWith(mapping + " EXCEPTION") && h.Action == "UnityPersistentDataPath" && h.Label == moved);
        }

        /// <summary>
        /// Builds a feedback with a single action; the action id is stored as its int value and the
        /// data as text, such as "25" stars or "4" levels.
        /// </summary>
        private static IssueFeedback Feedback(string id, string installationId, string message, IssueFeedbackActionId action, string data)
        {
            var feedback = new IssueFeedback { Id = id, InstallationId = installationId, Message = message };
            feedback.Actions.Add(new IssueFeedbackAction { Action = (int)action, Data = data });
            return feedback;
        }

        /// <summary>
        /// Single throws unless exactly one IssueFeedbackManager exists; the private field is read
        /// by reflection, so if it is renamed GetField returns null and this call throws.
        /// </summary>
        private static bool FeedbackChecked()
        {
            var manager = UnityEngine.Object.FindObjectsOfType<IssueFeedbackManager>().Single();
            return (bool)typeof(IssueFeedbackManager).GetField("_checked", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        }
    }
}
