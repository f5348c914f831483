/*
 * In survival mode only, asks Tips at start to show the survival score tip with an empty
 * completion callback.
 */
using Assets.Scripts.AppServices;
using UnityEngine;
using UnityFramework;

namespace Assets.Scripts.Scenes.Upgrades
{
    public class SurvivalMode : UnityFramework.ApplicationScript<GameApplication, GameManager>
    {
        private void Start()
        {
            if (GameManager.GameMode == GameMode.Survival)
                Application.Tips.ShowTip(TipId.SurvivalModeScore, () => { });
        }
    }
}
