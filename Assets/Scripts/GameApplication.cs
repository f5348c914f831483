/*
 * Builds and wires the game's application layer on top of ApplicationBase. Setup picks a data
 * folder, creates the GameManager, registers scenes, instantiates audio, analytics and purchase
 * components from prefabs when the inspector left them empty, and creates the game dialogs under
 * ControlsCanvas. Load checks PlayerPrefs and file storage, quitting through an error dialog if
 * storage could not be initialized, before it loads analytics, ads and game state; Loaded then
 * starts the intro scene and Google Play sign-in. Hardware Back presses close one visible dialog
 * in a fixed priority order, or ask to quit outside levels. Store purchases become stars or
 * unlocked upgrade parts, and failed saves of state objects are retried on coroutines sharing one
 * attempt counter that can end in a forced quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Scripts.AppServices;
using Assets.Scripts.Scenes;
using Assets.Scripts.Scenes.Level;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Data;
using UnityFramework.Helpers;
using Application = UnityEngine.Application;
using File = System.IO.File;
using GoogleAnalytics = Assets.Scripts.AppServices.GoogleAnalytics;

namespace Assets.Scripts
{
    public class GameApplication : ApplicationBase
    {
        /// <summary>
        /// Backing fields for the lazily created framework dialogs below; each stays null until its
        /// property is first read.
        /// </summary>
        private ILoadingScreen _loadingScreen;
        private ISplashScreen _splashScreen;
        private IMessageBox _messageBox;
        private ISettingsDialog _settingsDialog;
        private IAppServicesLogViewer _logViewer;

        /// <summary>
        /// Scene references set in the inspector; ControlsCanvas is the parent of every component
        /// built by CreateComponent, so it must be assigned before Setup runs, while AudioSources,
        /// GoogleAnalyticsV4 and UnityIAPManager are instantiated from prefabs in Setup if left
        /// empty.
        /// </summary>
        public Camera Camera;
        public Canvas Canvas;
        public Canvas ControlsCanvas;
        public AudioSources AudioSources;
        public GoogleAnalyticsV4 GoogleAnalyticsV4;
        public UnityIAPManager UnityIAPManager;

        /// <summary>
        /// Counts failed-save retries across all state types since the last successful retry;
        /// OnSaveDtoError compares it against 10 and sets it to int.MinValue once the quit dialog
        /// is shown.
        /// </summary>
        private int _saveDtoAttempts;
        /// <summary>
        /// One pending retry coroutine per state type name, so a new failure of the same type
        /// replaces the older retry instead of stacking another one.
        /// </summary>
        private readonly Dictionary<string, Coroutine> _saveDtoCoroutines = new Dictionary<string, Coroutine>();

        public bool NewVersionAvailable { get; set; }

        /// <summary>
        /// True while any of these dialogs is open; the list matches the dialogs ButtonPressed
        /// closes, and PauseDialog and LevelCompletedDialog are not part of this check.
        /// </summary>
        public bool IsAnyDialogVisible
        {
            get
            {
                return MessageBox.IsVisible ||
                       SettingsDialog.IsVisible ||
                       LeaderboardDialog.IsVisible ||
                       StoreDialog.IsVisible ||
                       WhatsNewDialog.IsVisible ||
                       TextInputDialog.IsVisible ||
                       GdprConsentDialog.IsVisible;
            }
        }

        /// <summary>
        /// Gets the game loading screen.
        /// </summary>
        public override ILoadingScreen LoadingScreen
        {
            // Created on first access from a Resources prefab and parented under ControlsCanvas;
            // if the prefab fails to load, CreateComponent yields null and the next read tries
            // again. The other framework dialogs below follow the same pattern.
            get { return _loadingScreen ?? (_loadingScreen = CreateComponent<LoadingScreen>("AppServices/Prefabs/LoadingScreen")); }
        }

        /// <summary>
        /// Gets the game splash screen.
        /// </summary>
        public override ISplashScreen SplashScreen
        {
            get { return _splashScreen ?? (_splashScreen = CreateComponent<SplashScreen>("AppServices/Prefabs/SplashScreen")); }
        }

        /// <summary>
        /// Gets the game message box.
        /// </summary>
        public override IMessageBox MessageBox
        {
            get { return _messageBox ?? (_messageBox = CreateComponent<MessageBox>("AppServices/Prefabs/MessageBox")); }
        }

        /// <summary>
        /// Gets the game settings dialog.
        /// </summary>
        public override ISettingsDialog SettingsDialog
        {
            get { return _settingsDialog ?? (_settingsDialog = CreateComponent<SettingsDialog>("AppServices/Prefabs/SettingsDialog")); }
        }

        /// <summary>
        /// Gets the application services log viewer.
        /// </summary>
        public override IAppServicesLogViewer LogViewer
        {
            get { return _logViewer ?? (_logViewer = CreateComponent<LogViewer>("AppServices/Prefabs/LogViewer")); }
        }

        /// <summary>
        /// Displays an error message.
        /// </summary>
        public void ShowErrorMessage(ResourceString title, ResourceString message)
        {
            // Texts are translated into the player's chosen language from the GameManager
            // settings, so this needs Setup to have created the GameManager.
            Language language = ((GameManager)base.GameManager).Settings.Language;
            string titleText = Localization.Translate(language, title);
            string messageText = Localization.Translate(language, message);

            // The empty callback makes this a plain notice; closing it triggers nothing further.
            MessageBox.Show(titleText, messageText, MessageBoxIcon.Error, MessageBoxButton.Ok, (button) => { });
        }

        /// <summary>
        /// Displays an network error message.
        /// </summary>
        public void ShowNetworkErrorMessage(ResourceString title)
        {
            Language language = ((GameManager)base.GameManager).Settings.Language;
            string titleText = Localization.Translate(language, title);
            // Only the title varies; the body is always the shared network-error text, shown with
            // a warning icon rather than an error icon.
            string messageText = Localization.Translate(language, ResourceStrings.NetworkError);

            MessageBox.Show(titleText, messageText, MessageBoxIcon.Warning, MessageBoxButton.Ok, (button) => { });
        }

        /// <summary>
        /// These services and dialogs are all assigned once in Setup and are null before it runs.
        /// </summary>
        public IGooglePlay GooglePlay { get; private set; }
        public IIAPManager IAPManager { get; private set; }
        public AnalyticsServices Analytics { get; private set; }
        public TipsServices Tips { get; private set; }
        public AdManager AdManager { get; private set; }
        public SoundManager SoundManager { get; private set; }
        public FactsServices Facts { get; private set; }
        public PauseDialog PauseDialog { get; private set; }
        public LevelCompletedDialog LevelCompletedDialog { get; private set; }
        public LeaderboardDialog LeaderboardDialog { get; private set; }
        public StoreDialog StoreDialog { get; private set; }
        public WhatsNewDialog WhatsNewDialog { get; private set; }
        public TextInputDialog TextInputDialog { get; private set; }
        public GdprConsentDialog GdprConsentDialog { get; private set; }

        protected override void Setup()
        {
            base.Setup();

            // Runs before the GameManager is created; Load later checks FilesStorage.IsInitialized
            // to learn whether a root path was found.
            SetupFileStorage();

            // Determine the build type
            if (Application.isEditor)
            {
                // Editor runs always use the development build type, whatever Constants.BuildType
                // says.
                Mode = BuildType.Development;
            }
            else
            {
                Mode = Constants.BuildType;
            }

            // Setup game logic
            GameManager = new GameManager(this);

            GameManager gameManager = (GameManager)base.GameManager;
            // Failed saves of progress state are routed to OnSaveDtoError for a delayed retry.
            gameManager.Progress.SaveError += OnSaveDtoError;

            // Register scenes
            Scenes.Register(1, "Start");
            // ShowBetaTestInvitation checks for id 4 (Upgrades), and ButtonPressed treats scenes
            // below Scene.Level as menus where Back asks to quit.
            Scenes.Register(2, "Mode");
            Scenes.Register(3, "Levels");
            Scenes.Register(4, "Upgrades");
            Scenes.Register(5, "Level");

            // Initialize misc services
            if (AudioSources == null)
            {
                // Prefab fallbacks let the scene leave these inspector fields empty.
                AudioSources = Instantiate("Prefabs/AudioSources").GetComponent<AudioSources>();
            }

            if (GoogleAnalyticsV4 == null)
            {
                GoogleAnalyticsV4 = Instantiate("Prefabs/GoogleAnalytics").GetComponent<GoogleAnalyticsV4>();
            }

            if (UnityIAPManager == null)
            {
                UnityIAPManager = Instantiate("Prefabs/UnityIAPManager").GetComponent<UnityIAPManager>();
            }

            if (Constants.GooglePlayEnabled)
            {
                // Google Play and Google Analytics get a disabled implementation when switched off
                // in Constants, so the rest of the class calls them without checks.
                GooglePlay = new GooglePlay();
            }
            else
            {
                GooglePlay = new DisabledGooglePlay();
            }

            IGoogleAnalytics googleAnalytics;
            if (Constants.GoogleAnalyticsEnabled)
            {
                googleAnalytics = new GoogleAnalytics(GoogleAnalyticsV4);
            }
            else
            {
                googleAnalytics = new DisabledGoogleAnalytics();
            }

            // Store results come back through PurchaseProcessedCallback and PurchaseFailedCallback
            // below.
            IAPManager = new IAPManager(UnityIAPManager)
            {
                PurchaseProcessedCallback = PurchaseProcessedCallback,
                PurchaseFailedCallback = PurchaseFailedCallback
            };

            // Enabled only after IAPManager and its callbacks exist.
            UnityIAPManager.enabled = true;

            SoundManager = new SoundManager(AudioSources, this);

            // Initialize services
            Analytics = new AnalyticsServices(googleAnalytics);
            AdManager = new AdManager(this);
            Tips = new TipsServices(this);
            Facts = new FactsServices(this);

            // Create dialogs
            LevelCompletedDialog = CreateComponent<LevelCompletedDialog>("Prefabs/LevelCompletedDialog");
            LeaderboardDialog = CreateComponent<LeaderboardDialog>("Prefabs/LeaderboardDialog");
            StoreDialog = CreateComponent<StoreDialog>("Prefabs/StoreDialog");
            PauseDialog = CreateComponent<PauseDialog>("Prefabs/PauseDialog");
            WhatsNewDialog = CreateComponent<WhatsNewDialog>("Prefabs/WhatsNewDialog");
            TextInputDialog = CreateComponent<TextInputDialog>("Prefabs/TextInputDialog");
            GdprConsentDialog = CreateComponent<GdprConsentDialog>("Prefabs/GdprConsentDialog");

            // Subscribe on game events
            Scenes.SceneLoaded += OnSceneLoaded;
            // Google Play sign-in is attempted again whenever connectivity changes to available.
            InternetConnectionChecker.IsAvailableChanged += OnInternetIsAvailableChanged;
        }

        /// <summary>
        /// Unity message; only gaining focus is forwarded, and only once Setup has created
        /// AdManager.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus && AdManager != null)
            {
                AdManager.OnApplicationFocus();
            }
        }

        protected override void Load()
        {
            base.Load();

            // Runs before the storage check, so PlayerPrefs health is reported even when the app
            // is about to quit.
            CheckPlayerPrefs();

            // Check data access and quit the application if it is not allowed
            if (!FilesStorage.IsInitialized)
            {
                // Settings are not loaded yet, so the language comes from the system: Russian
                // systems get Russian, all others English.
                Language language = Application.systemLanguage == SystemLanguage.Russian ? Language.Russian : Language.English;
                string title = Localization.Translate(language, ResourceStrings.Error);
                string message = Localization.Translate(language, ResourceStrings.DataAccessError);

                // Closing this dialog leads to the quit callback, which blocks scene navigation
                // and ends the analytics session before quitting.
                MessageBox.Show(title, message, MessageBoxIcon.Error, new[] { MessageBoxButton.Ok }, false, false, (button) =>
                {
                    Scenes.DisableNavigation();
                    Analytics.SendError("Files Storage not initialized. SHUTTING DOWN APP", null, false);
                    Analytics.StopSessionEvent();

                    Application.Quit();
                });

                // Analytics, ads and game data are not loaded when storage is unavailable.
                return;
            }

            // Records the chosen data root in PlayerPrefs and flushes it right away.
            PlayerPrefs.SetString("persistedDataPath", FilesStorage.RootDataPath);
            PlayerPrefs.Save();

            Analytics.Load();
            AdManager.Load();
            GameManager.Load();
        }

        protected override void Loaded()
        {
            base.Loaded();

            // The intro scene is loaded additively on top of the current one, together with its
            // music.
            Scenes.LoadAdditive(Scene.Intro);
            SoundManager.Play(Music.Intro, false, 1f);
            GooglePlay.Initialize();

            // Sign-in happens here only if online; otherwise OnInternetIsAvailableChanged signs in
            // once a connection appears.
            if (InternetConnectionChecker.IsAvailable)
            {
                GooglePlay.SignIn(true, (success) => { });
            }
        }

        protected override void ButtonPressed(SystemButton button)
        {
            base.ButtonPressed(button);

            // Back closes only the first visible dialog in this order, so with two dialogs open
            // the MessageBox goes first and a second press closes the next one.
            if (button == SystemButton.Back)
            {
                if (MessageBox.IsVisible)
                {
                    MessageBox.Close();
                }
                else if (SettingsDialog.IsVisible)
                {
                    SettingsDialog.Close();
                }
                else if (LeaderboardDialog.IsVisible)
                {
                    LeaderboardDialog.Close();
                }
                else if (StoreDialog.IsVisible)
                {
                    StoreDialog.Close();
                }
                else if (WhatsNewDialog.IsVisible)
                {
                    WhatsNewDialog.Close();
                }
                else if (TextInputDialog.IsVisible)
                {
                    TextInputDialog.Close();
                }
                else if (GdprConsentDialog.IsVisible)
                {
                    // Back button is ignored while the consent dialog is shown
                }
                else
                {
                    // With no dialog open, menu scenes (ids below Scene.Level) ask to quit; inside
                    // a level Back does nothing here.
                    int scene = Scenes.GetActiveScene();

                    if (scene < Scene.Level)
                    {
                        GameManager gameManager = (GameManager)base.GameManager;
                        string title = Localization.Translate(gameManager.Settings.Language, ResourceStrings.Confirmation);
                        string message = Localization.Translate(gameManager.Settings.Language, ResourceStrings.QuitConfirmation);

                        MessageBox.Show(title, message, MessageBoxIcon.Question, new[] { MessageBoxButton.Yes, MessageBoxButton.No }, (btn) =>
                        {
                            if (btn == MessageBoxButton.Yes)
                            {
                                // The analytics session is ended before quitting.
                                Analytics.StopSessionEvent();
                                Application.Quit();
                            }
                        });
                    }
                }
            }
        }

        private void OnSceneLoaded(int sceneId, string sceneName, float loadingTime)
        {
            // Every scene load reports its loading time, then may show the beta invitation.
            Analytics.SendSceneLoadingTime(sceneName, loadingTime);

            ShowBetaTestInvitation(sceneId);
        }

        private void OnInternetIsAvailableChanged()
        {
            if (InternetConnectionChecker.IsAvailable)
            {
                GooglePlay.SignIn(true, (success) => { });
            }
        }

        /// <summary>
        /// Errors reported by the base class are forwarded to analytics only; no dialog is shown.
        /// </summary>
        protected override void OnError(string error, string stackTrace)
        {
            Analytics.SendError(error, stackTrace, false);
        }

        /// <summary>
        /// Picks the data root by looking for marker files, first in
        /// Application.persistentDataPath, then the Unity path, then the Android path; the first
        /// match wins, so an existing data folder stays in use.
        /// </summary>
        private void SetupFileStorage()
        {
            if (FileExists(Path.Combine(Application.persistentDataPath, "bc57a95a-168f-4374-b31c-cdfb07891457")))
            {
                // Used legacy path
                FilesStorage.InitializeRootDataPath(Application.persistentDataPath);
                // Only this path turns on long file names for saved state.
                StateDtoWrapper.UseLongFileName = true;

                Log.Message("Used legacy data path: " + Application.persistentDataPath);
                return;
            }

            string unityDataPath = FilesStorage.GetUnityDataPath();
            string androidDataPath = FilesStorage.GetAndroidDataPath();

            if (FileExists(Path.Combine(unityDataPath, "bc57a95a")))
            {
                // Used unity path
                FilesStorage.InitializeRootDataPath(unityDataPath);
                Log.Message("Used unity data path: " + unityDataPath);
                return;
            }

            // The Android path may be null, so it is checked only when present.
            if (androidDataPath != null && FileExists(Path.Combine(androidDataPath, "bc57a95a")))
            {
                // Used android path
                FilesStorage.InitializeRootDataPath(androidDataPath);
                Log.Message("Used android data path: " + androidDataPath);
                return;
            }

            // Try get any available path
            for (int attempt = 0; attempt < 10; attempt++)
            {
                string rootDataPath = FilesStorage.GetAvailableRootDataPath();
                if (!string.IsNullOrEmpty(rootDataPath))
                {
                    FilesStorage.InitializeRootDataPath(rootDataPath);
                    Log.Message("Used available data path: " + rootDataPath);
                    break;
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Retries File.Exists up to 10 times 100 ms apart when it throws; a path that keeps
        /// throwing counts as missing, so the caller moves on to the next candidate.
        /// </summary>
        private bool FileExists(string filePath)
        {
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    return File.Exists(filePath);
                }
                catch
                {
                    Thread.Sleep(100);
                }
            }

            return false;
        }

        /// <summary>
        /// Offers beta testing once, on scene 4 (registered as Upgrades), when the feature is on,
        /// the device is online, it has not been shown yet and the player has reached
        /// Constants.BetaTestInvitationLevel.
        /// </summary>
        private void ShowBetaTestInvitation(int sceneId)
        {
            if (!Constants.BetaTestInvitationEnabled)
            {
                return;
            }

            if (sceneId != 4)
            {
                return;
            }

            if (!InternetConnectionChecker.IsAvailable)
            {
                return;
            }

            GameManager gameManager = (GameManager)base.GameManager;

            if (gameManager.Progress.BetaTestInvitationShown)
            {
                return;
            }

            if (gameManager.Progress.CurrentLevel < Constants.BetaTestInvitationLevel)
            {
                return;
            }

            // Marked shown and saved before the dialog opens, so it is not offered again even if
            // the player answers No.
            gameManager.Progress.BetaTestInvitationShown = true;
            gameManager.Progress.Save();

            string invitationTitle = Localization.Translate(gameManager.Settings.Language, ResourceStrings.BetaTestInvitationTitle);
            string invitationMessage = Localization.Translate(gameManager.Settings.Language, ResourceStrings.BetaTestInvitationMessage);

            // Yes leads to an instruction box, then a text input; only Ok in that input sends the
            // entered text to analytics.
            MessageBox.Show(invitationTitle, invitationMessage, MessageBoxIcon.Question, MessageBoxButtons.YesNo, invitationResponse =>
            {
                if (invitationResponse == MessageBoxButton.Yes)
                {
                    string info = Localization.Translate(gameManager.Settings.Language, ResourceStrings.BetaTestInvitationInstruction);
                    MessageBox.Show(invitationTitle, info, MessageBoxIcon.Info, MessageBoxButton.Ok, infoResponse =>
                    {
                        TextInputDialog.Show(invitationTitle, string.Empty, (btn, email) =>
                        {
                            if (btn == MessageBoxButton.Ok)
                            {
                                Analytics.SendBetaTesterEmail(email);
                            }
                        });
                    });
                }
            });
        }

        /// <summary>
        /// Writes a fixed key/value pair, saves, reads it back and reports whether the round trip
        /// matched; any exception is reported as a failure with its message.
        /// </summary>
        private void CheckPlayerPrefs()
        {
            try
            {
                PlayerPrefs.SetString("0929c30b-3422-44b0-a330-bbdbb47f52ca", "77879b46bd354fe0adca41b556c0e2db");
                PlayerPrefs.Save();

                bool success = string.Equals(PlayerPrefs.GetString("0929c30b-3422-44b0-a330-bbdbb47f52ca"), "77879b46bd354fe0adca41b556c0e2db");
                Analytics.SendPlayerPrefsCheckResult(success, null);
            }
            catch (Exception exception)
            {
                Analytics.SendPlayerPrefsCheckResult(false, exception.Message);
            }
        }
        /// <summary>
        /// Maps the product id, compared case-insensitively, to a reward: star packs add that many
        /// stars and save at once, unlock products make upgrade parts available and silence their
        /// unlock tips; an unknown id grants nothing but is still reported and completed.
        /// </summary>
        private PurchaseProcessingResult PurchaseProcessedCallback(Product product)
        {
            GameManager gameManager = (GameManager)base.GameManager;

            List<UpgradePartTypeId> availableUpgradeParts = new List<UpgradePartTypeId>();
            List<string> suppressedTips = new List<string>();
            string productId = product.definition.id;

            if (string.Equals(productId, "com.teltanor.seabattle.game_stars_20", StringComparison.InvariantCultureIgnoreCase))
            {
                gameManager.Progress.AddAdvStars(20);
                gameManager.Progress.Save();
            }
            else if (string.Equals(productId, "com.teltanor.seabattle.game_stars_50", StringComparison.InvariantCultureIgnoreCase))
            {
                gameManager.Progress.AddAdvStars(50);
                gameManager.Progress.Save();
            }
            else if (string.Equals(productId, "com.teltanor.seabattle.game_stars_100", StringComparison.InvariantCultureIgnoreCase))
            {
                gameManager.Progress.AddAdvStars(100);
                gameManager.Progress.Save();
            }
            else if (string.Equals(productId, "com.teltanor.seabattle.game_unlock_armor", StringComparison.InvariantCultureIgnoreCase))
            {
                availableUpgradeParts.Add(UpgradePartTypeId.Armor);
                suppressedTips.Add(TipId.ArmorPartUnlocked);
            }
            else if (string.Equals(productId, "com.teltanor.seabattle.game_unlock_repair", StringComparison.InvariantCultureIgnoreCase))
            {
                availableUpgradeParts.Add(UpgradePartTypeId.Repair);
                suppressedTips.Add(TipId.RepairPartUnlocked);
            }
            else if (string.Equals(productId, "com.teltanor.seabattle.game_unlock_shield", StringComparison.InvariantCultureIgnoreCase))
            {
                availableUpgradeParts.Add(UpgradePartTypeId.Shield);
                suppressedTips.Add(TipId.ShieldPartUnlocked);
            }
            else if (string.Equals(productId, "com.teltanor.seabattle.game_unlock_megabomb", StringComparison.InvariantCultureIgnoreCase))
            {
                availableUpgradeParts.Add(UpgradePartTypeId.MegaBomb);
                suppressedTips.Add(TipId.MegaBombPartUnlocked);
            }

            if (string.Equals(productId, "com.teltanor.seabattle.game_unlock_magnet", StringComparison.InvariantCultureIgnoreCase))
            {
                availableUpgradeParts.Add(UpgradePartTypeId.Magnet);
                suppressedTips.Add(TipId.MagnetPartUnlocked);
            }

            else if (string.Equals(productId, "com.teltanor.seabattle.game_unlock_all_5", StringComparison.InvariantCultureIgnoreCase))
            {
                // The bundle unlocks all five parts at once, with the same tip suppression as the
                // single unlocks.
                availableUpgradeParts.Add(UpgradePartTypeId.Armor);
                availableUpgradeParts.Add(UpgradePartTypeId.Repair);
                availableUpgradeParts.Add(UpgradePartTypeId.Shield);
                availableUpgradeParts.Add(UpgradePartTypeId.MegaBomb);
                availableUpgradeParts.Add(UpgradePartTypeId.Magnet);

                suppressedTips.Add(TipId.ArmorPartUnlocked);
                suppressedTips.Add(TipId.RepairPartUnlocked);
                suppressedTips.Add(TipId.ShieldPartUnlocked);
                suppressedTips.Add(TipId.MegaBombPartUnlocked);
                suppressedTips.Add(TipId.MagnetPartUnlocked);
            }

            // Star packs leave the list empty and were saved above; for unlocks, tips are
            // suppressed before parts are forced available, then progress is saved once.
            if (availableUpgradeParts.Any())
            {
                suppressedTips.ForEach(Tips.SuppressTip);
                availableUpgradeParts.ForEach(gameManager.Progress.ForcePartAvailability);
                gameManager.Progress.Save();
            }

            // Purchase analytics carry the current level and the store transaction id.
            Analytics.SendPurchaseProcessedEvent(gameManager.Progress.CurrentLevel, product.transactionID);

            // Complete tells Unity IAP the purchase is finished, so the reward above must already
            // be granted at this point.
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// User cancellation and declined payments end silently; every other failure reason shows
        /// the store purchase error.
        /// </summary>
        private void PurchaseFailedCallback(Product product, PurchaseFailureReason purchaseFailureReason)
        {
            if (purchaseFailureReason == PurchaseFailureReason.UserCancelled)
            {
                return;
            }

            if (purchaseFailureReason == PurchaseFailureReason.PaymentDeclined)
            {
                return;
            }

            ShowErrorMessage(ResourceStrings.Store, ResourceStrings.StorePurchaseError);
        }

        /// <summary>
        /// Loads a prefab from Resources, instantiates it under ControlsCanvas without keeping its
        /// world position, and returns its component of type T; a missing prefab gives default(T).
        /// </summary>
        private T CreateComponent<T>(string resourceName)
        {
            GameObject uiObject = Instantiate(Resources.Load(resourceName)) as GameObject;
            if (uiObject == null)
            {
                return default(T);
            }

            uiObject.transform.SetParent(ControlsCanvas.transform, false);

            return uiObject.GetComponent<T>();
        }

        /// <summary>
        /// Handles a failed save: reports it, cancels any pending retry for the same state type and
        /// schedules a new one.
        /// </summary>
        private void OnSaveDtoError(IStateDtoWrapper dto, Exception exception)
        {
            int scene = Scenes.GetActiveScene();

            // The runtime type name keys the retry slot, so different state objects of the same
            // type share one slot.
            string dtoType = dto.GetType().ToString();
            string error = string.Format("Saving [{0}] ({1}:{2})", dtoType, exception.GetType().Name, exception.Message);
            Analytics.SendError(error, exception.StackTrace, false);

            if (_saveDtoCoroutines.ContainsKey(dtoType))
            {
                StopCoroutine(_saveDtoCoroutines[dtoType]);
            }

            // More than 10 counted failures outside a level end the session: the 12th failure in a
            // row sees a count of 11 and shows the quit dialog. Inside a level retries continue
            // and the count keeps rising, so the dialog comes with the first failure after leaving
            // the level.
            if (_saveDtoAttempts > 10 && scene != Scene.Level)
            {
                // From int.MinValue later failures, which increment from there, do not reach the
                // limit again unless a successful retry resets it to 0; no new retry is started on
                // this path.
                _saveDtoAttempts = int.MinValue;
                Scenes.DisableNavigation();

                GameManager gameManager = (GameManager)base.GameManager;
                string title = Localization.Translate(gameManager.Settings.Language, ResourceStrings.Error);
                string message = Localization.Translate(gameManager.Settings.Language, ResourceStrings.DataAccessError);

                MessageBox.Show(title, message, MessageBoxIcon.Error, new[] { MessageBoxButton.Ok }, false, false, (button) =>
                {
                    error = string.Format("Saving [{0}] SHUTTING DOWN APP ({1}:{2})", dtoType, exception.GetType().Name, exception.Message);
                    Analytics.SendError(error, exception.StackTrace, false);
                    Analytics.StopSessionEvent();

                    Application.Quit();
                });

                return;
            }

            _saveDtoAttempts++;
            // Fills the slot for this type with a fresh delayed retry.
            _saveDtoCoroutines[dtoType] = StartCoroutine(SaveDtoCoroutine(dto, exception));
        }

        /// <summary>
        /// Waits 5 seconds of scaled game time and saves once; on success the shared counter resets
        /// to 0 and the original error is reported as handled, while a failed Save leaves the
        /// counter as it is.
        /// </summary>
        private IEnumerator SaveDtoCoroutine(IStateDtoWrapper dto, Exception exception)
        {
            yield return new WaitForSeconds(5);

            if (dto.Save())
            {
                _saveDtoAttempts = 0;
                string dtoType = dto.GetType().ToString();
                string error = string.Format("Saving [{0}] ({1}:{2})", dtoType, exception.GetType().Name, exception.Message);
                Analytics.SendErrorHandled(error);
            }
        }
    }
}
