/*
 * Downloads a list of issue feedback records, keeps the ones addressed to this installation that
 * are not yet marked handled, and applies them once the Mode scene is showing and no dialog is
 * open. A fetch is started at Start, on every connectivity change while online, and on each scene
 * load until one response has been parsed. Records are consumed one at a time: each is removed,
 * recorded as handled and saved before its message is shown and its actions run. Its actions can
 * add stars or mark a run of levels complete with full score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityFramework;
using UnityFramework.API;
using UnityFramework.Extensions;
using UnityFramework.Helpers;

namespace Assets.Scripts.Helpers
{
    public class IssueFeedbackManager : ApplicationScript<GameApplication, GameManager>
    {
        /// <summary>
        /// Fetched with a plain GET, and the body is handed to IssueFeedbacksContainer.Load.
        /// </summary>
        private const string IssueFeedbackUrl = "https://drive.google.com/uc?export=download&id=ISSUE_FEEDBACK_FILE_ID";

        /// <summary>
        /// Pending records for this installation. HandleFeedbacks consumes this list from the
        /// front, and each successful fetch replaces it wholesale.
        /// </summary>
        private List<IssueFeedback> _feedbacks = new List<IssueFeedback>();
        /// <summary>
        /// Set only once a response has been parsed. Until then every scene load starts another
        /// fetch.
        /// </summary>
        private bool _checked;

        private void OnEnable()
        {
            // Lets a fetch that failed while offline be retried. CheckFeedback checks availability
            // itself, so a change to offline starts nothing.
            InternetConnectionChecker.IsAvailableChanged += CheckFeedback;
            Application.Scenes.SceneLoaded += ScenesOnSceneLoaded;
        }

        private void OnDisable()
        {
            InternetConnectionChecker.IsAvailableChanged -= CheckFeedback;
            Application.Scenes.SceneLoaded -= ScenesOnSceneLoaded;
        }

        private void Start()
        {
            CheckFeedback();
        }

        /// <summary>
        /// The fetch started here is asynchronous and has not updated _feedbacks by the checks
        /// below. So this load can only show records from an earlier fetch.
        /// </summary>
        private void ScenesOnSceneLoaded(int sceneId, string sceneName, float loadingTime)
        {
            if (!_checked)
                CheckFeedback();

            if (GameManager.Progress.DemoMode)
                return;

            if (sceneId != Scene.Mode)
                return;

            if (_feedbacks.Any())
                StartCoroutine(WaitForEmptyScreenCoroutine());
        }

        private void CheckFeedback()
        {
            if (InternetConnectionChecker.IsAvailable)
                StartCoroutine(CheckFeedbackCoroutine());
        }

        private IEnumerator CheckFeedbackCoroutine()
        {
            var request = UnityWebRequest.Get(IssueFeedbackUrl);
            request.certificateHandler = new CustomCertificateHandler();
            yield return request.SendWebRequest();

            // Failures go to analytics with a null feedback. _checked stays false, so a later
            // scene load tries again.
            if (request.isNetworkError || request.isHttpError)
            {
                Application.Analytics.SendIssueFeedbackAction(null, string.Format("Unable to get the data: " + request.error));
                request.Dispose();
                yield break;
            }
            try
            {
                var feedbacksContainer = IssueFeedbacksContainer.Load(request.downloadHandler.data);
                var installationId = Application.Analytics.GetInstallationId();
                // Set after parsing and reading the installation id but before filtering. An
                // exception from Load leaves it false.
                _checked = true;
                // Installation ids match case-insensitively. For example, three records where one
                // targets another installation and one is already handled leave a single pending
                // record.
                _feedbacks = feedbacksContainer.Feedbacks
                    .Where(feedback => string.Equals(feedback.InstallationId, installationId, StringComparison.InvariantCultureIgnoreCase))
                    .Where(feedback => !GameManager.Progress.IsFeedbackHandled(feedback.Id))
                    .ToList();
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
            finally
            {
                // Disposes on both the success and the exception path. The error branch above
                // exits before this try, so it disposes on its own.
                request.Dispose();
            }
        }

        /// <summary>
        /// Waits one second, then polls once a second while any dialog is visible. It checks the
        /// scene and the list again because the player may have left Mode, or the list may have
        /// emptied, during the wait.
        /// </summary>
        private IEnumerator WaitForEmptyScreenCoroutine()
        {
            yield return new WaitForSeconds(1);

            while (Application.IsAnyDialogVisible)
            {
                yield return new WaitForSeconds(1);
            }

            if (Application.Scenes.GetActiveScene() == Scene.Mode && _feedbacks.Any())
            {
                HandleFeedbacks(_feedbacks);
            }
        }

        /// <summary>
        /// Marks the record handled and saves before running its actions, so a failure later on
        /// cannot make it replay.
        /// </summary>
        private void HandleFeedbacks(List<IssueFeedback> feedbacks)
        {
            var feedback = feedbacks.First();
            feedbacks.Remove(feedback);
            GameManager.Progress.FeedbackHandled(feedback.Id);
            GameManager.Progress.Save();

            if (!string.IsNullOrEmpty(feedback.Message))
            {
                var title = Localization.Translate(GameManager.Settings.Language,
                    ResourceStrings.FeedbackMessageTitle);
                // The next record is handled only from the close callback, so message boxes appear
                // one after another rather than stacked.
                Application.MessageBox.Show(title,
                    feedback.Message, MessageBoxIcon.Info, new[] { MessageBoxButton.Ok }, new ResourceString[0], false, false,
                    (button) =>
                    {
                        ExecuteActions(feedback);
                        if(feedbacks.Any())
                            HandleFeedbacks(feedbacks);
                    });
                return;
            }

            // A record without a message runs its actions at once and recurses straight into the
            // next record.
            ExecuteActions(feedback);
            if(feedbacks.Any())
                HandleFeedbacks(feedbacks);
        }

        private void ExecuteActions(IssueFeedback feedback)
        {
            // Each action has its own try, so one bad action is reported and the remaining actions
            // still run.
            foreach (var feedbackAction in feedback.Actions)
            {
                try
                {
                    // Action is cast to IssueFeedbackActionId. Values with no matching case are
                    // skipped without a report.
                    switch ((IssueFeedbackActionId)feedbackAction.Action)
                    {
                        case IssueFeedbackActionId.Stars:
                            {
                                // Data holds the count as a decimal string. Non-numeric text makes
                                // int.Parse throw, which the catch reports.
                                var starCount = int.Parse(feedbackAction.Data);
                                GameManager.Progress.AddAdvStars(starCount);
                                break;
                            }
                        case IssueFeedbackActionId.Levels:
                            {
                                var completedLevels = int.Parse(feedbackAction.Data);
                                var currentLevel = GameManager.Progress.CurrentLevel;
                                // The change only moves progress forward. For example, with Data
                                // "5" and CurrentLevel 2, the levels are cleared and rebuilt as 1
                                // to 5, each with 3 stars and its max score. With CurrentLevel 5
                                // or above, nothing changes.
                                if (currentLevel < completedLevels)
                                {
                                    GameManager.Progress.Levels.Clear();
                                    for (int i = 1; i < completedLevels + 1; i++)
                                    {
                                        var progressInfo = new LevelProgressInfo()
                                        {
                                            Level = i,
                                            Stars = 3,
                                            Score = (int)Specification.Level.GetMaxScore(i),
                                            TimeStamp = DateTime.Now.ToString("g")
                                        };
                                        GameManager.Progress.Levels.Add(progressInfo);
                                    }
                                    // The total score is recomputed from the rebuilt list, so it
                                    // equals the sum of those max scores.
                                    GameManager.Progress.SetScore(new SecureNumber(GameManager.Progress.Levels.Sum(l => l.Score)));
                                }
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    Application.Analytics.SendIssueFeedbackAction(feedback, string.Format("Execute actions error: {0}:{1}", ex.GetType().Name, ex.Message));
                }
            }
            // One save covers every action, including the ones that failed.
            GameManager.Progress.Save();
        }
    }
}
