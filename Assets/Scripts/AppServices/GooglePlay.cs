/*
 * Wraps the Play Games platform behind IGooglePlay; Initialize builds a default client
 * configuration and activates the platform. The leaderboard, score and user methods first check
 * IsAuthenticated; when signed out, they answer the callback synchronously with a negative result
 * instead of calling the platform. LoadScores, LoadMoreScores, LoadUsers and ReportScore guard the
 * caller's callback: if it throws, they log the error and call it once more with a failure result.
 * SignIn and SignOut announce changes through AuthenticationStateChanged.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;
using UnityFramework;
using Log = UnityFramework.Log;

namespace Assets.Scripts.AppServices
{
  public class GooglePlay : IGooglePlay
  {
    public event Action AuthenticationStateChanged;
    
    public void Initialize()
    {
      try
      {
        var configuration = new PlayGamesClientConfiguration.Builder().Build();

        // Debug logging is on for every build mode except Release.
        PlayGamesPlatform.DebugLogEnabled = !(ApplicationBase.Mode == BuildType.Release);
        
        PlayGamesPlatform.InitializeInstance(configuration);
        PlayGamesPlatform.Activate();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "GooglePlay.Initialize()");
      }
    }

    public bool IsAuthenticated()
    {
      try
      {
        // Any exception while reading the local user is logged and treated as signed out.
        return PlayGamesPlatform.Instance.localUser.authenticated;
      }
      catch (Exception ex)
      {
        Log.Error(ex, "GooglePlay.IsAuthenticated()");
      }

      return false;
    }

    public ILocalUser GetLocalUser()
    {
      // Returns the platform's user only while authenticated, so callers get either a signed-in
      // user or null.
      return IsAuthenticated() ? PlayGamesPlatform.Instance.localUser : null;
    }

    public void SignIn(bool silent, Action<bool> callback)
    {
      // Already signed in: the callback runs synchronously with true and no state change is
      // announced, since nothing changed.
      if (IsAuthenticated())
      {
        callback.Invoke(true);
        return;
      }

      try
      {
        Log.Message("GooglePlay: Signing in ...");

        // silent is passed through to the platform. The caller's callback runs first, guarded so
        // its exception is logged. AuthenticationStateChanged is then raised whether the sign-in
        // succeeded or not, so listeners should re-read IsAuthenticated.
        PlayGamesPlatform.Instance.Authenticate(success =>
        {
          try
          {
            callback.Invoke(success);
          }
          catch (Exception ex)
          {
            Log.Error(ex, "GooglePlay.SignIn callback");
          }
          
          NotifyAuthenticationStateChanged();
        }, silent);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "GooglePlay.SignIn()");
      }
    }

    public void SignOut()
    {
      if (!IsAuthenticated())
      {
        return;
      }
      
      try
      {
        Log.Message("GooglePlay: Signing out ...");

        // The event is raised right after the platform sign-out returns, inside the same try, so a
        // throwing subscriber is logged by the catch below.
        PlayGamesPlatform.Instance.SignOut();
        NotifyAuthenticationStateChanged();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "GooglePlay.SignOut()");
      }
    }

    public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
    {
      if (!IsAuthenticated())
      {
        // A NotAuthorized result with no leaderboard id is returned at once, without contacting
        // the platform.
        callback.Invoke(new LeaderboardScoreData(null, ResponseStatus.NotAuthorized));
        return;
      }

      try
      {
        PlayGamesPlatform.Instance.LoadScores(leaderboardId, start, rowCount, collection, timeSpan, data =>
        {
          try
          {
            callback.Invoke(data);
          }
          catch (Exception ex)
          {
            Log.Error(ex, "GooglePlay.LoadScores callback");
            // If the caller's callback throws, it is called a second time with an InternalError
            // result for the same leaderboard; that second call is not guarded.
            callback.Invoke(new LeaderboardScoreData(leaderboardId, ResponseStatus.InternalError));
          }
        });
      }
      catch (Exception ex)
      {
        // Only exceptions thrown synchronously by the platform call reach here, and then the
        // callback is never invoked.
        Log.Error(ex, "GooglePlay.LoadScores()");
      }
    }

    public void LoadMoreScores(ScorePageToken token, int rowCount, Action<LeaderboardScoreData> callback)
    {
      if (!IsAuthenticated())
      {
        callback.Invoke(new LeaderboardScoreData(null, ResponseStatus.NotAuthorized));
        return;
      }

      try
      {
        PlayGamesPlatform.Instance.LoadMoreScores(token, rowCount, data =>
        {
          try
          {
            callback.Invoke(data);
          }
          catch (Exception ex)
          {
            Log.Error(ex, "GooglePlay.LoadScores callback");
            // The error result takes its leaderboard id from the page token, since this method has
            // no id parameter.
            callback.Invoke(new LeaderboardScoreData(token.LeaderboardId, ResponseStatus.InternalError));
          }
        });
      }
      catch (Exception ex)
      {
        Log.Error(ex, "GooglePlay.LoadScores()");
      }
    }

    public void LoadUsers(string[] userIds, Action<IUserProfile[]> callback)
    {
      if (!IsAuthenticated())
      {
        // An empty array, not null, signals that no profiles could be loaded.
        callback.Invoke(new IUserProfile[0]);
        return;
      }

      try
      {
        PlayGamesPlatform.Instance.LoadUsers(userIds, profiles =>
        {
          try
          {
            callback.Invoke(profiles);
          }
          catch (Exception ex)
          {
            Log.Error(ex, "GooglePlay.LoadUsers callback");
            callback.Invoke(new IUserProfile[0]);
          }
        });
      }
      catch (Exception ex)
      {
        Log.Error(ex, "GooglePlay.LoadUsers()");
      }
    }

    public void ShowLeaderboard(string leaderboardId, Action<bool> callback)
    {
      if (!IsAuthenticated())
      {
        callback.Invoke(false);
        return;
      }

      try
      {
        Log.Message("GooglePlay: Showing leaderboard '{0}' ...", leaderboardId);
        PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId, status =>
        {
          // Only UIStatus.Valid counts as success; every other status reaches the callback as
          // false.
          var success = status == UIStatus.Valid;
          callback.Invoke(success);
        });
      }
      catch (Exception ex)
      {
        Log.Error(ex, "GooglePlay.ShowLeaderboard()");
      }
    }

    public void ReportScore(int score, string leaderboardId, Action<bool> callback)
    {
      if (!IsAuthenticated())
      {
        callback.Invoke(false);
        return;
      }

      try
      {
        Log.Message("GooglePlay: Report score ...");
        
        PlayGamesPlatform.Instance.ReportScore(score, leaderboardId, success =>
        {
          try
          {
            callback.Invoke(success);
          }
          catch (Exception ex)
          {
            Log.Error(ex, "GooglePlay.ReportScore callback");
            // A throwing callback is called once more with false.
            callback.Invoke(false);
          }
        });
      }
      catch (Exception ex)
      {
        Log.Error(ex, "GooglePlay.ReportScore()");
      }
    }

    private void NotifyAuthenticationStateChanged()
    {
      // Copying the event to a local keeps the check and the call on the same delegate; subscriber
      // exceptions are not caught here and pass to the calling code.
      var callback = AuthenticationStateChanged;
      if (!ReferenceEquals(callback, null))
      {
        callback.Invoke();
      }
    }
  }
}
