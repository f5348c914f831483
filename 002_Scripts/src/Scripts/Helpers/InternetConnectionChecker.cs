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

        public static event Action IsAvaliableChanged;

        public static bool IsAvailable
        {
            get
            {
                var available = Application.internetReachability != NetworkReachability.NotReachable;
                if (_available.HasValue && _available.Value != available)
                {
                    _available = available;
                    var handler = IsAvaliableChanged;
                    if (handler != null)
                        handler();
                }
                _available = available;
                return available;
            }
        }
    }
}
