// Stand-in for the Google Play Games plugin's GooglePlayGames.BasicApi types (legacy API, <= v0.10): the configuration,
// leaderboard enums and the LeaderboardScoreData answer (its (string, ResponseStatus) ctor public here).
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public enum ResponseStatus
    {
        Success = 1,
        InternalError = -2,
        NotAuthorized = -3
    }

    public enum UIStatus
    {
        Valid = 1,
        NotAuthorized = -3
    }

    public enum LeaderboardStart
    {
        TopScores = 1,
        PlayerCentered = 2
    }

    public enum LeaderboardCollection
    {
        Public = 1,
        Social = 2
    }

    public enum LeaderboardTimeSpan
    {
        /// <summary>
        /// Only AllTime is declared here; the plugin also has Daily and Weekly.
        /// </summary>
        AllTime = 3
    }

    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }

    // Where a further page of a leaderboard starts.
    public class ScorePageToken
    {
        internal ScorePageToken(string leaderboardId, int offset)
        {
            LeaderboardId = leaderboardId;
            Offset = offset;
        }

        public string LeaderboardId { get; private set; }

        internal int Offset { get; private set; }
    }

    /// <summary>
    /// The plugin's class also carries NextPageToken and PrevPageToken; this one has neither, so no
    /// page token is handed out.
    /// </summary>
    public class LeaderboardScoreData
    {
        public LeaderboardScoreData(string leaderboardId, ResponseStatus status)
        {
            LeaderboardId = leaderboardId;
            Status = status;
            Scores = new IScore[0];
        }

        internal string LeaderboardId { get; private set; }

        public ResponseStatus Status { get; private set; }

        public bool Valid
        {
            get { return Status == ResponseStatus.Success; }
        }

        public IScore PlayerScore { get; internal set; }

        public IScore[] Scores { get; internal set; }
    }
}
