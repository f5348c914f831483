/*
 * Implements IGooglePlay as permanently signed out and inert: IsAuthenticated is false and
 * GetLocalUser is null. The sign-in, leaderboard, score and user methods return without ever
 * invoking the supplied callback, so callers must not wait on one arriving.
 */
using System;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

namespace Assets.Scripts.AppServices
{
  public class DisabledGooglePlay : IGooglePlay
  {
    /// <summary>
    /// Never raised in this class.
    /// </summary>
    public event Action AuthenticationStateChanged;
    
    public void Initialize()
    {
    }

    public bool IsAuthenticated()
    {
      return false;
    }

    public ILocalUser GetLocalUser()
    {
      return null;
    }

    public void SignIn(bool silent, Action<bool> callback)
    {
    }

    public void SignOut()
    {
    }

    public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
    {
    }

    public void LoadMoreScores(ScorePageToken token, int rowCount, Action<LeaderboardScoreData> callback)
    {
    }

    public void LoadUsers(string[] userIds, Action<IUserProfile[]> callback)
    {
    }

    public void ShowLeaderboard(string leaderboardId, Action<bool> callback)
    {
    }

    public void ReportScore(int score, string leaderboardId, Action<bool> callback)
    {
    }
  }
}
