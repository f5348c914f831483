// Stand-in for UnityEngine.Networking.DownloadHandler (Unity engine): holds the body that a UnityWebRequest received.
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal DownloadHandler()
        {
        }

        // null until a response body has arrived.
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? null : Encoding.UTF8.GetString(data); }
        }
    }
}
