/*
 * Base class that gives each test a fresh game. Each test gets its own data folder through
 * SEABATTLE_DATA_PATH, the internet flag, system language and web base are cleared, and the game's
 * static state is reset. StartGame boots the host, collects the log into Messages and Errors, and
 * runs frames until the Start scene has loaded. RestartGame resets the engine and the statics but
 * keeps the data folder, so a second run reads the files the first one wrote. Tests run one at a
 * time, because they share static state and process environment variables.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Assets.Scripts;
using UnityEngine;
using UnityFramework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeaBattle.Tests
{
    /// <summary>
    /// A fresh machine for each test: its own data folder, offline, English, the engine stand-in reset.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath;
        protected readonly List<string> Messages = new List<string>();
        protected readonly List<string> Errors = new List<string>();

        protected GameTest()
        {
            // A new Guid for each test, so no test sees another test's files.
            DataPath = Path.Combine(Path.GetTempPath(), "seabattle-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("SEABATTLE_DATA_PATH", DataPath);
            // Null removes the variable, so each test starts offline unless it calls Online.
            Environment.SetEnvironmentVariable("SEABATTLE_INTERNET", null);
            Environment.SetEnvironmentVariable("SEABATTLE_SYSTEM_LANGUAGE", null);
            Environment.SetEnvironmentVariable("SEABATTLE_WEB_BASE", null);
            ResetStatics();
        }

        public virtual void Dispose()
        {
            // Resets the engine and the statics so the next test starts empty; a failed delete of
            // the folder is ignored.
            StandIn.Reset();
            ResetStatics();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }

        protected GameApplication App { get; private set; }

        protected GameManager Game { get { return (GameManager)App.GameManager; } }

        /// <summary>
        /// Starts the game as the host does and runs frames until the Start scene is loaded.
        /// </summary>
        protected GameApplication StartGame()
        {
            // StandIn.Reset clears the log handlers, so after a restart this is the only handler
            // and no message is recorded twice.
            Application.logMessageReceived += (condition, stackTrace, type) =>
            {
                Messages.Add(condition);
                if (type == LogType.Error || type == LogType.Exception)
                    Errors.Add(condition);
            };
            App = SeaBattle.Host.Boot.Start();
            // Waits for the log line the game writes once the Start scene has loaded.
            RunUntil(() => Messages.Contains("Loading scene Start completed"));
            return App;
        }

        /// <summary>
        /// Restarts the game on the same machine, as a second run of the player.
        /// </summary>
        protected GameApplication RestartGame()
        {
            // Environment variables and the data folder are kept, so the game finds its saved
            // files again; Reset also re-reads PlayerPrefs.
            StandIn.Reset();
            ResetStatics();
            Messages.Clear();
            Errors.Clear();
            return StartGame();
        }

        /// <summary>
        /// Time here is simulated: at 1/60 s per frame, the default 30 seconds allow 1800 frames.
        /// The condition is checked before each frame, so a condition that is already true runs no
        /// frame.
        /// </summary>
        protected static void RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            for (var time = 0f; !condition(); time += 1f / 60f)
            {
                Assert.True(time < maxSeconds, "condition not reached in " + maxSeconds + " s");
                StandIn.RunFrame();
            }
        }

        /// <summary>
        /// Frames until the condition holds, giving the requests on this machine real time to be answered.
        /// </summary>
        protected static void RunUntilAnswered(Func<bool> condition)
        {
            // A wall-clock limit with a 5 ms sleep per frame, because the answers come from other
            // threads, such as WebServer's, which running frames alone does not advance.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "no answer in 10 s");
                StandIn.RunFrame();
                Thread.Sleep(5);
            }
        }

        protected static void Online()
        {
            Environment.SetEnvironmentVariable("SEABATTLE_INTERNET", "ReachableViaLocalAreaNetwork");
        }

        protected void LoadScene(int scene)
        {
            App.Scenes.LoadAdditive(scene);
            // The extra half second (about 30 frames) lets the scene's own start-up work run
            // before the test looks at it.
            RunUntil(() => App.Scenes.GetActiveScene() == scene && !App.LoadingScreen.IsVisible);
            StandIn.RunSeconds(0.5f);
        }

        protected static void PressKey(KeyCode key)
        {
            // Held down for exactly one frame, so the game sees one press followed by one release.
            StandIn.SetKey(key, true);
            StandIn.RunFrame();
            StandIn.SetKey(key, false);
            StandIn.RunSeconds(1f);
        }

        protected static void Click(string objectName, string handler, object argument = null)
        {
            var target = GameObject.Find(objectName);
            Assert.NotNull(target);
            // SendMessage calls the named handler on the object with the argument; the second of
            // frames that follows lets delayed work finish before the test checks.
            target.SendMessage(handler, argument);
            StandIn.RunSeconds(1f);
        }

        /// <summary>
        /// Static state of the game and the stand-ins that a real run starts without.
        /// </summary>
        private static void ResetStatics()
        {
            // Set by reflection because these members are not public; each test must see them as a
            // real first run would.
            SetStatic(typeof(ApplicationBase), "InstanceInternal", null);
            SetStatic(typeof(UnityFramework.Data.StateDtoWrapper), "UseLongFileName", false);
            SetStatic(typeof(FilesStorage), "_rootDataPath", null);
            SetStatic(typeof(UnityFramework.Helpers.InternetConnectionChecker), "_available", null);
            ((List<string>)typeof(Log).GetField("_log", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Log.SetAppenders(null);
            UnityEngine.Purchasing.StandInStore.Paid = false;
            AppodealAds.Unity.Api.StandInAppodeal.Reset();
            // The scores that Google Play keeps belong to this machine's player: none yet.
            SetStatic(typeof(GooglePlayGames.PlayGamesPlatform), "_instance", null);
            Assets.Scripts.Helpers.CountryDetector.CountryInfo = null;
        }

        /// <summary>
        /// Tries a property first, then a field; a name that is neither makes GetField return null,
        /// and the call throws.
        /// </summary>
        private static void SetStatic(Type type, string name, object value)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
            var property = type.GetProperty(name, flags);
            if (property != null)
                property.SetValue(null, value);
            else
                type.GetField(name, flags).SetValue(null, value);
        }

        /// <summary>
        /// The web on this machine (SEABATTLE_WEB_BASE): serves Files by the request's path and query, 404 otherwise.
        /// </summary>
        protected sealed class WebServer : IDisposable
        {
            /// <summary>
            /// Concurrent because the test thread fills it while the server thread reads it.
            /// </summary>
            public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
            private readonly HttpListener _listener = new HttpListener();
            private readonly Thread _thread;

            public WebServer()
            {
                // Binding port 0 lets the system pick a free port; the probe is then stopped and
                // HttpListener takes that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                _listener.Prefixes.Add(address);
                _listener.Start();
                // The game reads this base address, so its requests reach this server while it is
                // running.
                Environment.SetEnvironmentVariable("SEABATTLE_WEB_BASE", address);
                _thread = new Thread(Serve) { IsBackground = true };
                _thread.Start();
            }

            /// <summary>
            /// Each request is answered by its path and query, for example DownloadPath plus a file
            /// id; an unknown key gets a 404 with an empty body.
            /// </summary>
            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is stopped, and returning ends the
                    // thread.
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    byte[] body;
                    if (!Files.TryGetValue(context.Request.Url.PathAndQuery, out body))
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
                // Cleared first so a later run does not reach a stopped server; Join waits at most
                // one second for the thread to end.
                Environment.SetEnvironmentVariable("SEABATTLE_WEB_BASE", null);
                _listener.Stop();
                _listener.Close();
                _thread.Join(1000);
            }
        }
    }
}
