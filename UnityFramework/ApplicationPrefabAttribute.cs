using System;

namespace UnityFramework
{
    /// <summary>
    /// Names the application type whose prefab a scene script needs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationPrefabAttribute : Attribute
    {
        /// <summary>
        /// Stored as given; nothing checks that it is non-null or derives from ApplicationBase.
        /// </summary>
        public ApplicationPrefabAttribute(Type applicationType)
        {
            ApplicationType = applicationType;
        }

        public Type ApplicationType { get; private set; }
    }
}
