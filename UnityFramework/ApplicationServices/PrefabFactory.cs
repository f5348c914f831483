/*
 * Builds the objects for one resource name through an injected instantiate delegate and keeps them
 * for reuse. Instantiate first takes a queued released instance, and only builds a new one when
 * the queue holds none. Release deactivates an instance and queues it. _instances keeps every
 * instance built here, and release never removes them from it, so Dispose can destroy all of them
 * through the destroy delegate and then empty both collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityFramework.API;

namespace UnityFramework.ApplicationServices
{
    /// <summary>
    /// Pools the instances of one prefab: released instances are handed out again.
    /// </summary>
    public class PrefabFactory : IPrefabFactory
    {
        private readonly string _resourceName;
        private readonly Func<string, GameObject> _instantiate;
        private readonly Action<UnityEngine.Object> _destroy;
        private readonly List<PrefabInstance> _instances = new List<PrefabInstance>();
        private readonly Queue<PrefabInstance> _released = new Queue<PrefabInstance>();

        public PrefabFactory(string resourceName, Func<string, GameObject> instantiate, Action<UnityEngine.Object> destroy)
        {
            _resourceName = resourceName;
            _instantiate = instantiate;
            _destroy = destroy;
        }

        public void WarmUp()
        {
            Resources.Load(_resourceName);
        }

        public PrefabInstance Instantiate()
        {
            while (_released.Count > 0)
            {
                var released = _released.Dequeue();
                // A queued instance whose object Unity has already destroyed compares equal to
                // null and is skipped.
                if (released == null)
                    continue;
                // Only reused instances are flagged; a freshly built one keeps IsRecycled false.
                released.IsRecycled = true;
                released.gameObject.SetActive(true);
                return released;
            }
            var instance = _instantiate(_resourceName).GetComponent<PrefabInstance>();
            instance.Factory = this;
            _instances.Add(instance);
            return instance;
        }

        internal void Release(PrefabInstance instance)
        {
            // A second release of the same instance is ignored, so it is never queued twice and
            // handed to two callers.
            if (_released.Contains(instance))
                return;
            instance.gameObject.SetActive(false);
            _released.Enqueue(instance);
        }

        public void Dispose()
        {
            foreach (var instance in _instances)
            {
                if (instance != null)
                    _destroy(instance.gameObject);
            }
            _instances.Clear();
            _released.Clear();
        }
    }
}
