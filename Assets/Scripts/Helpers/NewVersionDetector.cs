/*
 * Fetches a version string from a fixed URL, parses it, and sets Application.NewVersionAvailable
 * when it is greater than the running version. It checks at Start when online and again on every
 * connectivity change. This code only ever sets the flag to true, never back to false.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine.Networking;
using UnityFramework;
using UnityFramework.Extensions;
using UnityFramework.Helpers;

namespace Assets.Scripts.Helpers
{
    public class NewVersionDetector : ApplicationScript<GameApplication, GameManager>
    {
        private const string NewVersionUrl = "https://drive.google.com/uc?export=download&id=NEW_VERSION_FILE_ID";

        private void OnEnable()
        {
            InternetConnectionChecker.IsAvailableChanged += CheckNewVersion;
        }

        private void OnDisable()
        {
            InternetConnectionChecker.IsAvailableChanged -= CheckNewVersion;
        }

        private void Start()
        {
            if (InternetConnectionChecker.IsAvailable)
                    CheckNewVersion();
        }

        private void CheckNewVersion()
        {
            // Unlike Start, this does not check availability, so a change to offline still starts
            // a request.
            StartCoroutine(CheckNewVersionCoroutine());
        }

        private IEnumerator CheckNewVersionCoroutine()
        {
            var request = UnityWebRequest.Get(NewVersionUrl);
            request.certificateHandler = new CustomCertificateHandler();
            yield return request.SendWebRequest();

            // Errors are dropped without a log or analytics report.
            if (request.isNetworkError || request.isHttpError)
            {
                request.Dispose();
                yield break;
            }
            try
            {
                var answer = Encoding.UTF8.GetString(request.downloadHandler.data);
                // Unreadable text falls back to 0.0, which is not greater than any valid running
                // version, so the flag stays as it was.
                var ver = answer.ToVersion(new Version(0, 0));
                if (ver > Application.Analytics.CurrentVersion)
                {
                    Application.NewVersionAvailable = true;
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
            finally
            {
                request.Dispose();
            }
        }
    }
}
