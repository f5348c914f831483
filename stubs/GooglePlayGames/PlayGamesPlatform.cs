// Stand-in for the Google Play Games plugin's GooglePlayGames.PlayGamesPlatform (legacy API, <= v0.10): sign-in succeeds
// for the local player of this machine when Application.internetReachability is not NotReachable; the scores reported
// are kept (the best one per leaderboard) and LoadScores/LoadMoreScores/LoadUsers answer from them. There is no UI.
// Every callback is called synchronously.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform _instance;

        private readonly LocalUser _localUser = new LocalUser();
        private readonly Dictionary<string, UserProfile> _knownUsers = new Dictionary<string, UserProfile>();
        // leaderboard id -> user id -> best score
        private readonly Dictionary<string, Dictionary<string, long>> _scores = new Dictionary<string, Dictionary<string, long>>();

        private PlayGamesPlatform()
        {
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (_instance == null)
                {
                    InitializeInstance(new PlayGamesClientConfiguration.Builder().Build());
                }
                return _instance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (_instance != null)
            {
                Debug.LogWarning("PlayGamesPlatform already initialized. Ignoring this call.");
                return;
            }
            _instance = new PlayGamesPlatform();
            LogDebug("PlayGamesPlatform initialized");
        }

        public static PlayGamesPlatform Activate()
        {
            LogDebug("Activating PlayGamesPlatform");
            return Instance;
        }

        public ILocalUser localUser
        {
            get { return _localUser; }
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            if (!_localUser.authenticated)
            {
                // In this stub, silent only changes the log line, whereas the plugin uses it to
                // try sign-in without showing its UI.
                var reachable = Application.internetReachability != NetworkReachability.NotReachable;
                LogDebug(string.Format("Authenticate (silent: {0}): {1}", silent, reachable ? "signed in" : "no network"));
                if (reachable)
                {
                    _localUser.SignIn();
                    _knownUsers[_localUser.id] = new UserProfile(_localUser.id, _localUser.userName);
                }
            }
            callback?.Invoke(_localUser.authenticated);
        }

        public void SignOut()
        {
            LogDebug("SignOut");
            _localUser.SignOut();
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!_localUser.authenticated || string.IsNullOrEmpty(board))
            {
                LogDebug("ReportScore can only be called after authentication, with a leaderboard id");
                callback?.Invoke(false);
                return;
            }
            Dictionary<string, long> boardScores;
            if (!_scores.TryGetValue(board, out boardScores))
            {
                _scores[board] = boardScores = new Dictionary<string, long>();
            }
            long best;
            // Here best always means highest, whereas the service follows each leaderboard's own
            // order, which can rank lower scores first.
            if (!boardScores.TryGetValue(_localUser.id, out best) || score > best)
            {
                boardScores[_localUser.id] = score;
            }
            LogDebug(string.Format("ReportScore: {0} to {1}", score, board));
            callback?.Invoke(true);
        }

        public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection,
            LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
        {
            var ranked = RankedScores(leaderboardId);
            var offset = 0;
            if (start == LeaderboardStart.PlayerCentered)
            {
                var own = Array.FindIndex(ranked, score => score.userID == _localUser.id);
                offset = own < 0 ? 0 : Math.Max(0, own - rowCount / 2);
            }
            callback?.Invoke(ScorePage(leaderboardId, ranked, offset, rowCount));
        }

        public void LoadMoreScores(ScorePageToken token, int rowCount, Action<LeaderboardScoreData> callback)
        {
            var ranked = RankedScores(token.LeaderboardId);
            callback?.Invoke(ScorePage(token.LeaderboardId, ranked, token.Offset, rowCount));
        }

        public void LoadUsers(string[] userIds, Action<IUserProfile[]> callback)
        {
            var profiles = new List<IUserProfile>();
            if (_localUser.authenticated)
            {
                // Only ids met in this run are found, which means just the local player once
                // signed in; other ids are left out of the answer, whereas the service would look
                // them up.
                foreach (var id in (userIds ?? new string[0]).Distinct())
                {
                    UserProfile profile;
                    if (id != null && _knownUsers.TryGetValue(id, out profile))
                    {
                        profiles.Add(profile);
                    }
                }
            }
            callback?.Invoke(profiles.ToArray());
        }

        public void ShowLeaderboardUI(string leaderboardId, Action<UIStatus> callback)
        {
            if (!_localUser.authenticated)
            {
                callback?.Invoke(UIStatus.NotAuthorized);
                return;
            }
            Debug.Log("PlayGamesPlatform: leaderboard UI for " + (leaderboardId ?? "all leaderboards") + " (no UI here)");
            callback?.Invoke(UIStatus.Valid);
        }

        // The scores of a leaderboard, best first, ranked 1..n (equal values share a rank). The same for both collections
        // (the only player known is the local one, who is in Public and in Social) and for the one time span, AllTime.
        private PlayGamesScore[] RankedScores(string leaderboardId)
        {
            Dictionary<string, long> boardScores;
            if (leaderboardId == null || !_scores.TryGetValue(leaderboardId, out boardScores))
            {
                return new PlayGamesScore[0];
            }
            var ordered = boardScores.OrderByDescending(pair => pair.Value).ThenBy(pair => pair.Key, StringComparer.Ordinal).ToArray();
            var ranked = new PlayGamesScore[ordered.Length];
            for (var i = 0; i < ordered.Length; i++)
            {
                var rank = i > 0 && ordered[i].Value == ordered[i - 1].Value ? ranked[i - 1].rank : i + 1;
                ranked[i] = new PlayGamesScore(ordered[i].Key, ordered[i].Value, rank);
            }
            return ranked;
        }

        private LeaderboardScoreData ScorePage(string leaderboardId, PlayGamesScore[] ranked, int offset, int rowCount)
        {
            if (!_localUser.authenticated)
            {
                return new LeaderboardScoreData(leaderboardId, ResponseStatus.NotAuthorized);
            }
            return new LeaderboardScoreData(leaderboardId, ResponseStatus.Success)
            {
                Scores = ranked.Skip(offset).Take(Math.Max(0, rowCount)).ToArray<IScore>(),
                PlayerScore = ranked.FirstOrDefault(score => score.userID == _localUser.id)
            };
        }

        private static void LogDebug(string message)
        {
            if (DebugLogEnabled)
            {
                Debug.Log(" *** [Play Games Plugin] " + message);
            }
        }

        private sealed class UserProfile : IUserProfile
        {
            public UserProfile(string id, string userName)
            {
                this.id = id;
                this.userName = userName;
            }

            public string id { get; private set; }

            public string userName { get; private set; }
        }

        // The player of this machine: named after the user account that runs the game.
        private sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public string id
            {
                get { return authenticated ? "local:" + Environment.UserName : string.Empty; }
            }

            public string userName
            {
                get { return authenticated ? Environment.UserName : string.Empty; }
            }

            public void SignIn()
            {
                authenticated = true;
            }

            public void SignOut()
            {
                authenticated = false;
            }
        }

        private sealed class PlayGamesScore : IScore
        {
            public PlayGamesScore(string userID, long value, int rank)
            {
                this.userID = userID;
                this.value = value;
                this.rank = rank;
            }

            public string userID { get; private set; }

            public long value { get; private set; }

            public int rank { get; private set; }
        }
    }
}
