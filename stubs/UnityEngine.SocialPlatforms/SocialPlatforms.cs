// Stand-in for UnityEngine.SocialPlatforms' interfaces (Unity engine): ILocalUser, IUserProfile, IScore, as implemented by
// the Google Play Games stand-in.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
    }

    public interface IScore
    {
        string userID { get; }
        long value { get; }
        int rank { get; }
    }
}
