using System;
using UnityEngine;

namespace UnityFramework.Helpers
{
    /// <summary>
    /// Tells whether the internet is reachable and raises an event when that changes.
    /// </summary>
    public static class InternetConnectionChecker
    {
        private static bool? _available;

        public static event Action IsAvailableChanged;

        public static bool IsAvailable
        {
            get
            {
                // Reading this property also checks, so it can raise IsAvailableChanged. Check
                // always sets _available, so Value never throws.
                Check();
                return _available.Value;
            }
        }

        /// <summary>
        /// Notices a change of the connection; the application calls it each frame.
        /// </summary>
        public static void Check()
        {
            var available = Application.internetReachability != NetworkReachability.NotReachable;
            // The first check only records the state; with no earlier value nothing has changed,
            // so no event is raised.
            var changed = _available.HasValue && _available.Value != available;
            _available = available;
            if (changed && IsAvailableChanged != null)
                IsAvailableChanged();
        }
    }
}
