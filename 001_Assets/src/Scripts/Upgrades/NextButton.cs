using Assets.Scripts.AppServices;
using Assets.Scripts.Common;
using UnityFramework;
using UnityEngine;

namespace Assets.Scripts.Scenes.Upgrades
{
    public class NextButton : ApplicationScript<GameApplication, GameManager>
    {
        public void OnClick()
        {
            Application.SoundManager.Play(Sound.ButtonClick);
            GameManager.LoadLevel();
        }
    }
}
