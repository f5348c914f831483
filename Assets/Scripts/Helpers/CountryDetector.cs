/*
 * Looks up the player's country from a public IP geolocation JSON service and keeps it in a static
 * property that the rest of the app reads. A lookup runs at Start when the internet is available,
 * and again each time the connection-availability event fires while the component is enabled.
 * Network or HTTP errors end the coroutine silently. A parse failure or a non-success status is
 * reported to analytics, and the previous value is kept.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityFramework;
using UnityFramework.Helpers;

namespace Assets.Scripts.Helpers
{
    public class CountryDetector : ApplicationScript<GameApplication>
    {
        /// <summary>
        /// JsonUtility maps JSON keys onto these public fields by name, so the lower-case field
        /// names must match the response keys exactly.
        /// </summary>
        [Serializable]
        public sealed class CountryInfoJson
        {
            public string status;
            public string message;
            public string country;
            public string countryCode;
        }

        /// <summary>
        /// The value is null until the first successful lookup, so readers must handle a missing
        /// country.
        /// </summary>
        private static CountryInfo _countryInfo;

        //---------------------------------------------    
        public static CountryInfo CountryInfo
        {
            get
            {
                return _countryInfo;
            }
            set
            {
                _countryInfo = value;
            }
        }

        //---------------------------------------------
        private void OnEnable()
        {
            // The subscription in OnEnable and the removal in OnDisable are paired so that a
            // disabled detector stops starting lookups.
            InternetConnectionChecker.IsAvailableChanged += RefreshCountryInfo;
        }

        //---------------------------------------------
        private void OnDisable()
        {
            InternetConnectionChecker.IsAvailableChanged -= RefreshCountryInfo;
        }

        //---------------------------------------------
        private void Start()
        {
            if (InternetConnectionChecker.IsAvailable)
            {
                RefreshCountryInfo();
            }
        }

        //---------------------------------------------
        private void RefreshCountryInfo()
        {
            StartCoroutine(RefreshCountryInfoCoroutine());
        }

        //---------------------------------------------
        private IEnumerator RefreshCountryInfoCoroutine()
        {
            var request = UnityWebRequest.Get("http://ip-api.com/json");

            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                request.Dispose();
                yield break;
            }

            // The response text starts as "No response" so the analytics report still carries a
            // value if reading the body throws.
            var responseText = "No response";
            try
            {
                responseText = request.downloadHandler.text;
                var countryInfoJson = JsonUtility.FromJson<CountryInfoJson>(responseText);

                if (!string.Equals(countryInfoJson.status, "success", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A non-success status is thrown as an exception so it goes through the same
                    // analytics reporting path as a parse failure.
                    throw new System.OperationCanceledException(string.Format("Status: {0}, Message: {1}", countryInfoJson.status, countryInfoJson.message));
                }

                _countryInfo = new CountryInfo(countryInfoJson.country, countryInfoJson.countryCode);
            }
            catch (Exception e)
            {
                Application.Analytics.SendError(string.Format("[W] {0} Helpers.CountryDetector::RefreshCountryInfoCoroutine", e.Message), responseText, false);
            }
            finally
            {
                // The request is disposed in finally, so it is released on success and on failure
                // alike.
                request.Dispose();
            }
        }
    }
}
