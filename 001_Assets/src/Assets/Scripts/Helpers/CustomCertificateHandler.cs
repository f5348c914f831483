using UnityEngine.Networking;

namespace Assets.Scripts.Helpers
{
    /// <summary>
    /// Accepts the server certificate of the game's downloads (new version, issue feedback from Google Drive),
    /// which the device's own certificate store may fail to validate.
    /// </summary>
    public class CustomCertificateHandler : CertificateHandler
    {
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            return true;
        }
    }
}
