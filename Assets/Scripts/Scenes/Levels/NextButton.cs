/*
 * Starts a level load through the game manager when clicked, with no checks or sound first.
 */
using UnityFramework;

namespace Assets.Scripts.Scenes.Levels
{
    [ApplicationPrefab(typeof(GameApplication))]
    public class NextButton : ApplicationScript<GameApplication, GameManager>
    {
        public void OnClick()
        {
            GameManager.LoadLevel();
        }
    }
}
