using UnityFramework;

namespace Assets.Scripts.Scenes.Levels
{
    [ApplicationPrefab(typeof(GameApplication))]
    public class NextButton : ApplicationScript<GameApplication>
    {
        public void OnClick()
        {
            Application.Scenes.LoadAdditive(Assets.Scripts.Scene.Level);
        }
    }
}
