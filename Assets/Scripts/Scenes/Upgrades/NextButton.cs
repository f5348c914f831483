/*
 * Plays the click sound and then asks GameManager to load the level when the button is clicked.
 */
using Assets.Scripts.AppServices;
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
