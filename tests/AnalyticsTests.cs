using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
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
        private const string AnalyticsFile = "324c61f3";
        private const string FilePassword = "FILE_PASSWORD_PLACEHOLDER";
        private const string IssueFeedbackFileId = "ISSUE_FEEDBACK_FILE_ID";
        private const string NewVersionFileId = "NEW_VERSION_FILE_ID";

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
            Assert.Single(App.Analytics.GetSessions());
            Assert.Contains(Hits, h => h.Kind == "session" && h.Value == "start");
            Assert.Contains(Hits, h => h.Kind == "event" && h.Value == "Scene Start" && h.Action == "Loading time");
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
            json = json.Replace("\"Version\":\"" + UnityEngine.Application.version + "\"", "\"Version\":\"1.2\"");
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
            new GameObject("ShareButton").AddComponent<ShareButton>();

            Click("ShareButton", "OnClick");

            Assert.Contains("Share: title 'Sea Battle', subject 'Try Sea Battle!', text 'Drop bombs on submarines", string.Join("\n", Messages));
            Assert.StartsWith("mailto:?subject=Try%20Sea%20Battle%21&body=Drop%20bombs%20on%20submarines", StandIn.LastOpenedUrl);
            Assert.Contains(Uri.EscapeDataString("https://play.google.com/store/apps/details?id=com.teltanor.seabattle.game"), StandIn.LastOpenedUrl);
        }

        // J37
        [Fact]
        public void IssueFeedbackForThisInstallationIsAppliedOnceOnTheMenuScene()
        {
            StartGame();
            Game.Progress.DemoMode = false;
            Game.Progress.Save();
            var installationId = App.Analytics.GetInstallationId();
            var stars = Game.Progress.Stars;

            var container = new IssueFeedbacksContainer();
            container.Feedbacks.Add(Feedback("F1", installationId, "Sorry! Here are your stars.", IssueFeedbackActionId.Stars, "25"));
            container.Feedbacks.Add(Feedback("F2", installationId.ToUpperInvariant(), null, IssueFeedbackActionId.Levels, "4"));
            container.Feedbacks.Add(Feedback("F3", Guid.NewGuid().ToString("N"), null, IssueFeedbackActionId.Stars, "1000"));
            using (var server = new WebServer())
            {
                server.Files[IssueFeedbackFileId] = IssueFeedbacksContainer.Save(container);
                GoOnline(server);

                RestartGame();
                RunUntilAnswered(() => FeedbackChecked());
                StandIn.RunSeconds(0.5f);
                LoadScene(Scene.Mode);
                RunUntil(() => App.MessageBox.IsVisible);
                Assert.Equal("Sorry! Here are your stars.", ((MessageBox)App.MessageBox).Message.text);
                Click("MessageBox(Clone)", "OnButtonClick", (int)MessageBoxButton.Ok);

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
            using (var server = new WebServer())
            {
                GoOnline(server);
                StartGame();
                var category = "Issue feedback action [" + App.Analytics.GetInstallationId() + "]";

                RunUntilAnswered(() => Hits.Any(h => h.Value == category));

                var hit = Hits.First(h => h.Value == category);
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
                server.Files[NewVersionFileId] = Encoding.UTF8.GetBytes(current.Major + "." + (current.Minor + 1));
                GoOnline(server);

                StartGame();
                RunUntilAnswered(() => App.NewVersionAvailable);
                StandIn.RunSeconds(0.5f);

                LoadScene(Scene.Mode);
                var button = new GameObject("SettingsButton").AddComponent<SettingsButton>();
                var icon = new GameObject("Icon");
                icon.transform.SetParent(button.transform, false);
                icon.AddComponent<Image>();
                var pulse = icon.AddComponent<ImagePulseEffect>();
                pulse.enabled = false;
                button.Icon = icon.GetComponent<Image>();
                StandIn.RunFrame();

                Assert.True(pulse.enabled);
            }
        }

        // J39
        [Fact]
        public void FileStorageCheckerReportsTheDataFolders()
        {
            StartGame();

            var deviceId = SystemInfo.deviceUniqueIdentifier;
            var mapping = "File Storage Checker [" + deviceId + "] MAPPING";
            var permissions = "File Storage Checker [" + deviceId + "] PERMISSIONS";
            Assert.Contains(Hits, h => h.Value == mapping && h.Action == "UnityPersistentDataPath" && h.Label == DataPath);
            Assert.Contains(Hits, h => h.Value == mapping && h.Action == "AndroidGetFilesDir" && h.Label.StartsWith("Error: PlatformNotSupportedException"));
            Assert.Contains(Hits, h => h.Value == permissions && h.Action == "UnityPersistentDataPath" && h.Label == "RW(True);CS(True);RWS(True)");
            Assert.Contains(Hits, h => h.Value == permissions && h.Action == "AndroidGetFilesDir" && h.Label == "Directory not available");
            Assert.DoesNotContain(Hits, h => h.Value.Contains("EXCEPTION"));

            // The data folder moved while the game runs: reported at the next scene load.
            StandIn.RunSeconds(0.5f);
            var moved = Path.Combine(DataPath, "moved");
            Environment.SetEnvironmentVariable("SEABATTLE_DATA_PATH", moved);
            LoadScene(Scene.Mode);
            Assert.Contains(Hits, h => h.Value.StartsWith(mapping + " EXCEPTION") && h.Action == "UnityPersistentDataPath" && h.Label == moved);
        }

        private static IssueFeedback Feedback(string id, string installationId, string message, IssueFeedbackActionId action, string data)
        {
            var feedback = new IssueFeedback { Id = id, InstallationId = installationId, Message = message };
            feedback.Actions.Add(new IssueFeedbackAction { Action = (int)action, Data = data });
            return feedback;
        }

        private static void GoOnline(WebServer server)
        {
            Environment.SetEnvironmentVariable("SEABATTLE_INTERNET", "ReachableViaLocalAreaNetwork");
            Environment.SetEnvironmentVariable("SEABATTLE_WEB_BASE", server.BaseAddress);
        }

        private static bool FeedbackChecked()
        {
            var manager = UnityEngine.Object.FindObjectsOfType<IssueFeedbackManager>().Single();
            return (bool)typeof(IssueFeedbackManager).GetField("_checked", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        }

        // Frames until the condition holds, giving the requests on this machine real time to be answered.
        private static void RunUntilAnswered(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "no answer in 10 s");
                StandIn.RunFrame();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// The web on this machine: serves the files the game downloads by their id (query "id"), 404 otherwise.
        /// </summary>
        private sealed class WebServer : IDisposable
        {
            public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
            private readonly HttpListener _listener = new HttpListener();
            private readonly Thread _thread;

            public WebServer()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                BaseAddress = "http://127.0.0.1:" + port + "/";
                _listener.Prefixes.Add(BaseAddress);
                _listener.Start();
                _thread = new Thread(Serve) { IsBackground = true };
                _thread.Start();
            }

            public string BaseAddress { get; private set; }

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    byte[] body;
                    var id = context.Request.QueryString["id"];
                    if (id == null || !Files.TryGetValue(id, out body))
                    {
                        context.Response.StatusCode = 404;
                        body = new byte[0];
                    }
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                _listener.Stop();
                _listener.Close();
                _thread.Join(1000);
            }
        }
    }
}
