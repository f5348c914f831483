/*
 * Sets the ship sprite of the Image on the same GameObject from the current game mode when the
 * component starts: the normal sprite for campaign and the survival sprite for survival. Any other
 * mode throws ArgumentOutOfRangeException.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

namespace Assets.Scripts.Scenes.Upgrades
{
    public class Ship : UnityFramework.ApplicationScript<GameApplication, GameManager>
    {
        public Sprite ShipNormal;
        public Sprite ShipSurvival;

        private void Start()
        {
            var image = GetComponent<Image>();
            switch (GameManager.GameMode)
            {
                case GameMode.Campaign:
                    image.sprite = ShipNormal;
                    break;
                case GameMode.Survival:
                    image.sprite = ShipSurvival;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("GameMode");
            }
        }
    }
}
