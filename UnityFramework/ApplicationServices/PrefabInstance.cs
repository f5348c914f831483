using UnityEngine;

namespace UnityFramework.ApplicationServices
{
    public abstract class PrefabInstance : MonoBehaviour
    {
        internal PrefabFactory Factory { get; set; }

        /// <summary>
        /// Gets a value indicating whether the instance was handed out again after a release.
        /// </summary>
        public bool IsRecycled { get; internal set; }

        /// <summary>
        /// Hands the instance back to its factory.
        /// </summary>
        public void Release()
        {
            // An instance without a factory, such as one placed in a scene, is destroyed instead.
            if (Factory != null)
                Factory.Release(this);
            else
                Destroy(gameObject);
        }
    }
    public abstract class PrefabInstance<TA> : PrefabInstance where TA : ApplicationBase
    {
        private TA _application;
        protected TA Application
        {
            // Cached on first access; the cast throws if the application is not TA.
            get { return _application ?? (_application = (TA)ApplicationBase.InstanceInternal); }
        }
    }
    public abstract class PrefabInstance<TA, TG>
        : PrefabInstance<TA> where TA : ApplicationBase where TG : GameManagerBase
    {
        private TG _gameManager;
        protected TG GameManager
        {
            // A null GameManager is not cached, so it is looked up again on the next access.
            get { return _gameManager ?? (_gameManager = (TG)ApplicationBase.InstanceInternal.GameManager); }
        }
    }
}
