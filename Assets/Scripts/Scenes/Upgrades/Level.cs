/*
 * Shows the current campaign level number in this object's Text, and hides the object in any other
 * game mode.
 */
using Assets.Scripts.AppServices;
using UnityFramework;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.Upgrades
{
    public class Level : ApplicationScript<GameApplication, GameManager>
    {
        private void Start()
        {
            if (GameManager.GameMode == GameMode.Campaign)
            {
                var campaignLevel = GetComponent<Text>();
                campaignLevel.text = GameManager.CurrentLevel.Level.ToString();
            }

            this.SetActive(GameManager.GameMode == GameMode.Campaign);
        }
    }
}
