/*
 * Loads a resource, instantiates it under a parent and returns its component of type T; the cast
 * requires the resource to be a GameObject.
 */
using UnityEngine;

namespace UnityFramework.Utilities
{
    public class Prefab
    {
        public static T Instantiate<T>(string resourceName, Transform parent, bool instantiateInWorldSpace)
        {
            return ((GameObject)Object.Instantiate(Resources.Load(resourceName), parent, instantiateInWorldSpace)).GetComponent<T>();
        }
    }
}
