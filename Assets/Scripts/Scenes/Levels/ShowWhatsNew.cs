/*
 * In Start, opens the what's-new dialog only when analytics report the first run of this version
 * but not the first run overall.
 */
using UnityFramework;

namespace Assets.Scripts.Scenes.Levels
{
    [ApplicationPrefab(typeof(GameApplication))]
    public class ShowWhatsNew : ApplicationScript<GameApplication, GameManager>
    {
        #region Unity events

        private void Start()
        {
            if (!Application.Analytics.FirstRun && Application.Analytics.FirstVersionRun)
            {
                Application.WhatsNewDialog.Show();
            }
        }

        #endregion
    }
}
