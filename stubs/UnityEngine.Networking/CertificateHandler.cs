// Stand-in for UnityEngine.Networking.CertificateHandler (Unity engine): the base class that decides whether the server
// certificate of a UnityWebRequest is accepted; a request given one (certificateHandler) lets it judge HTTPS certificates.
namespace UnityEngine.Networking
{
    public class CertificateHandler
    {
        // As in Unity, a handler that does not override this rejects every certificate.
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        internal bool Validate(byte[] certificateData)
        {
            return ValidateCertificate(certificateData);
        }
    }
}
