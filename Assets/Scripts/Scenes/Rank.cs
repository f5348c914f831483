/*
 * Shows the player's leaderboard rank for the current game mode. When the internet and Google Play
 * sign-in are both available, it loads one player-centred all-time score from the public
 * collection. If the player is missing there, it tries the social collection instead. A found rank
 * is saved to progress and shown, with the change from the previously saved rank displayed for
 * five seconds; otherwise a dash is shown. Losing either condition hides the widget, and auth or
 * connectivity events call the load again.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Assets.Scripts.AppServices;
using GooglePlayGames.BasicApi;
using UnityFramework;
using UnityFramework.Extensions;
using UnityFramework.Helpers;

namespace Assets.Scripts.Scenes
{
    [ApplicationPrefab(typeof (GameApplication))]
    public class Rank : ApplicationScript<GameApplication, GameManager>
    {
        /// <summary>
        /// Set once a load starts so repeated events do not reload. It is cleared when the
        /// conditions fail or when a callback arrives after disable, which allows a new load.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Set by OnDisable; late leaderboard callbacks check it and drop their result.
        /// </summary>
        private bool _disabled;

        public Text Text;

        public Image Image;

        public Image ProgressImage;

        #region Unity events

        private void OnEnable()
        {
            _disabled = false;

            // Both events call LoadScore, which rechecks both conditions itself.
            Application.GooglePlay.AuthenticationStateChanged += LoadScore;
            InternetConnectionChecker.IsAvailableChanged += LoadScore;
        }

        private void OnDisable()
        {
            _disabled = true;

            Application.GooglePlay.AuthenticationStateChanged -= LoadScore;
            InternetConnectionChecker.IsAvailableChanged -= LoadScore;
        }

        private void Start()
        {
            // Starts hidden; LoadScore then switches to the loading state or leaves it hidden.
            SetNotAvailable();
            LoadScore();
        }

        #endregion

        #region Private methods


        private void LoadScore()
        {
            if (InternetConnectionChecker.IsAvailable && Application.GooglePlay.IsAuthenticated())
            {
                if (_loaded) return;

                _loaded = true;
                SetLoadingState();

                LoadPublicScore();
            }
            else
            {
                _loaded = false;
                SetNotAvailable();
            }
        }

        private void LoadPublicScore()
        {
            Application.GooglePlay.LoadScores(GameManager.GetLeaderboardScoreId(), LeaderboardStart.PlayerCentered, 1, LeaderboardCollection.Public, LeaderboardTimeSpan.AllTime, scoreData =>
            {
                // A result arriving after disable is dropped, and _loaded is reset so a later
                // LoadScore call can load again.
                if (_disabled)
                {
                    _loaded = false;
                    return;
                }

                if (!scoreData.Valid)
                {
                    SetNoRank();
                    Log.Warning("Get public score failed: valid: {0}, status: {1}", scoreData.Valid, scoreData.Status);
                    return;
                }

                var rank = GetRank(scoreData);

                // A rank of 0 means the local user was not among the returned scores, so the
                // social collection is tried.
                if (rank > 0)
                {
                    SetRank(rank);
                }
                else
                {
                    LoadSocialScore();
                }
            });
        }

        private void LoadSocialScore()
        {
            Application.GooglePlay.LoadScores(GameManager.GetLeaderboardScoreId(), LeaderboardStart.PlayerCentered, 1, LeaderboardCollection.Social, LeaderboardTimeSpan.AllTime, scoreData =>
            {
                if (_disabled)
                {
                    _loaded = false;
                    return;
                }

                if (!scoreData.Valid)
                {
                    SetNoRank();
                    Log.Warning("Get social score failed: valid: {0}, status: {1}", scoreData.Valid, scoreData.Status);
                    return;
                }

                var rank = GetRank(scoreData);

                if (rank > 0)
                {
                    SetRank(rank);
                }
                else
                {
                    SetNoRank();
                }
            });
        }

        /// <summary>
        /// Not available hides the text, image and progress image. Loading shows the image and
        /// progress image, and available shows the text and image.
        /// </summary>
        private void SetNotAvailable()
        {
            Text.SetActive(false);
            Image.SetActive(false);
            ProgressImage.SetActive(false);
        }

        private void SetAvailable()
        {
            Text.SetActive(true);
            Image.SetActive(true);
            ProgressImage.SetActive(false);
        }

        private void SetLoadingState()
        {
            Text.SetActive(false);
            Image.SetActive(true);
            ProgressImage.SetActive(true);
        }

        /// <summary>
        /// Gain is the old rank minus the new rank, so a smaller rank number gives a positive gain.
        /// For example, a stored 120 and a new 100 shows "100 (+20)". With no stored rank (0) the
        /// gain stays 0, and unknown modes throw before anything is saved.
        /// </summary>
        private void SetRank(int rank)
        {
            var gameMode = GameManager.GameMode;
            var gain = 0;

            switch (gameMode)
            {
                case GameMode.Campaign:
                    if (GameManager.Progress.Rank > 0)
                    {
                        gain = GameManager.Progress.Rank - rank;
                    }
                    GameManager.Progress.Rank = rank;
                    break;
                case GameMode.Survival:
                    if (GameManager.Progress.RankSurvival > 0)
                    {
                        gain = GameManager.Progress.RankSurvival - rank;
                    }
                    GameManager.Progress.RankSurvival = rank;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("GameMode");
            }

            GameManager.Progress.Save();
            
            SetAvailable();

            Text.text = rank.ToString();

            StartCoroutine(ShowGain(rank, gain));
        }

        private void SetNoRank()
        {
            SetAvailable();

            Text.text = "-";
        }

        private int GetRank(GooglePlayGames.BasicApi.LeaderboardScoreData scoreData)
        {
            var localUser = Application.GooglePlay.GetLocalUser();
            // Matches the local user by id among the returned entries and returns 0 when the user
            // is absent.
            var myScore = System.Linq.Enumerable.FirstOrDefault(scoreData.Scores, s => s.userID == localUser.id);

            return myScore != null ? myScore.rank : 0;
        }

        #endregion

        #region Coroutines

        private IEnumerator ShowGain(int rank, int gain)
        {
            // A zero gain leaves the plain rank. Otherwise the signed change shows for 5 seconds
            // of scaled time before the plain rank returns.
            if (gain != 0)
            {
                Text.text = string.Format("{0} ({1}{2})", rank, gain > 0 ? "+" : "-", Mathf.Abs(gain));
                yield return new WaitForSeconds(5f);
                Text.text = rank.ToString();
            }
        }

        #endregion
    }
}
