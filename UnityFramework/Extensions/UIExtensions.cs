using UnityEngine;
using UnityEngine.UI;

namespace UnityFramework.Extensions
{
    public static class UIExtensions
    {
        #region Public methods

        /// <summary>
        /// A null component throws on the gameObject access below, before the null check applies.
        /// </summary>
        public static void SetActive(this Text text, bool active)
        {
            SetActive(text.gameObject, active);
        }

        public static void SetActive(this Image image, bool active)
        {
            SetActive(image.gameObject, active);
        }

        public static void SetActive(this Button button, bool active)
        {
            SetActive(button.gameObject, active);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sets game object active state.
        /// If object is null will do nothing.
        /// </summary>
        /// <param name="obj">GameObject</param>
        /// <param name="active">Active state</param>
        private static void SetActive(GameObject obj, bool active)
        {
            // Unity overloads this comparison, so a destroyed GameObject also counts as null and
            // is skipped.
            if (obj != null)
                obj.SetActive(active);
        }

        #endregion
    }
}
