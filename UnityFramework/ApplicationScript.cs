/*
 * Base classes for scene scripts that need the running ApplicationBase, and optionally its game
 * manager, cast to a concrete subclass type.
 */
using UnityEngine;

namespace UnityFramework
{
    public abstract class ApplicationScript : ApplicationScript<ApplicationBase, GameManagerBase>
    {
    }
    public abstract class ApplicationScript<TA>
        : MonoBehaviour where TA : ApplicationBase
    {
        private TA _application;
        protected TA Application
        {
            // Cast and cached on first access; an InvalidCastException is thrown if the running
            // application is not a TA.
            get { return _application ?? (_application = (TA)ApplicationBase.InstanceInternal); }
        }
        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
    }
    public abstract class ApplicationScript<TA, TG>
        : ApplicationScript<TA> where TA : ApplicationBase where TG : GameManagerBase
    {
        private TG _gameManager;
        protected TG GameManager
        {
            get { return _gameManager ?? (_gameManager = (TG)ApplicationBase.InstanceInternal.GameManager); }
        }
    }
}
