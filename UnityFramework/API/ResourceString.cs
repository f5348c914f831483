/*
 * Holds one text in both English and Russian, set once by the constructor.
 */
using System;

namespace UnityFramework.API
{
    public class ResourceString
    {
        #region Ctors

        public ResourceString(String english, String russian)
        {
            English = english;
            Russian = russian;
        }

        #endregion

        #region Props

        /// <summary>
        /// Private setters keep both texts fixed after construction.
        /// </summary>
        public string English { get; private set; }

        public string Russian { get; private set; }

        #endregion
    }
}
