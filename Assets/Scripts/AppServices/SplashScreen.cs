using UnityEngine;
using UnityFramework.API;

namespace Assets.Scripts.AppServices
{
    // The screen shown while the application starts; the first scene load hides it.
    public class SplashScreen : MonoBehaviour, ISplashScreen
    {
        /// <summary>
        /// Must be set on the prefab; Show and Hide only switch this object on and off.
        /// </summary>
        public GameObject Viewer;

        public void Show()
        {
            Viewer.SetActive(true);
        }

        public void Hide()
        {
            Viewer.SetActive(false);
        }
    }
}
