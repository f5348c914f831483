/*
 * Google Play Games access: sign in silently or interactively with a success callback, or sign
 * out. It loads leaderboard scores and reports new ones, and LoadUsers resolves user ids to
 * profiles. AuthenticationStateChanged is the event for changes in sign-in state.
 */
using System;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

namespace Assets.Scripts.AppServices
{
  public interface IGooglePlay
  {
    event Action AuthenticationStateChanged;

    void Initialize();

    bool IsAuthenticated();

    ILocalUser GetLocalUser();

    void SignIn(bool silent, Action<bool> callback);

    void SignOut();

    void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback);

    void LoadUsers(string[] userIds, Action<IUserProfile[]> callback);

    void ReportScore(int score, string leaderboardId, Action<bool> callback);
  }
}
