/*
 * Loads the mode-selection scene additively when the background is clicked, with no sound or
 * checks.
 */
using UnityFramework;

namespace Assets.Scripts.Scenes.Start
{
    [ApplicationPrefab(typeof(GameApplication))]
    public class Background : ApplicationScript
    {
        #region Public methods

        public void OnClick()
        {
            Application.Scenes.LoadAdditive(Assets.Scripts.Scene.Mode);
        }

        #endregion
    }
}
