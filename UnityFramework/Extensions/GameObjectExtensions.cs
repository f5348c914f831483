/*
 * Helpers for walking up the transform hierarchy and for fetching a transform's RectTransform.
 */
using UnityEngine;

namespace UnityFramework.Extensions
{
    public static class GameObjectExtensions
    {
        #region Public methods

        public static GameObject GetParent(this GameObject gameObject)
        {
            return GetParent(gameObject, 0);
        }

        /// <summary>
        /// Gets the ancestor that lies the given number of levels above the parent (0 = the parent).
        /// </summary>
        public static GameObject GetParent(this GameObject gameObject, int level)
        {
            var parent = gameObject.transform.parent;
            // Example: level 2 returns the object's great-grandparent. If the ancestors run out
            // first, the loop stops early and the method gives null.
            for (var i = 0; i < level && parent != null; i++)
            {
                parent = parent.parent;
            }
            return parent != null ? parent.gameObject : null;
        }

        public static RectTransform RectTransform(this Transform transform)
        {
            return transform.GetComponent<RectTransform>();
        }

        #endregion
    }
}
