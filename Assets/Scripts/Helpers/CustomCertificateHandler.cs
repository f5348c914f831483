using System.Security.Cryptography.X509Certificates;
using UnityEngine.Networking;

namespace Assets.Scripts.Helpers
{
    /// <summary>
    /// Judges the server certificate of the game's downloads (new version, issue feedback from Google Drive):
    /// accepted only when it chains to a root that the device trusts and is within its validity period.
    /// </summary>
    public class CustomCertificateHandler : CertificateHandler
    {
        /// <summary>
        /// Accepts the certificate when a chain to a trusted root builds under the chain policy.
        /// Revocation is not checked.
        /// </summary>
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            using var certificate = new X509Certificate2(certificateData);
            using var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            return chain.Build(certificate);
        }
    }
}
