using UnityEngine;

namespace Assets.Scripts.Scenes.Upgrades
{
    // The icons of the extra weapons, shared by the extra weapon items of the upgrades scene.
    public class ExtraWeaponIcons : MonoBehaviour
    {
        /// <summary>
        /// Picked in ExtraWeaponItem.Initialize; ShipBoost serves ExtraWeaponId.Boost.
        /// </summary>
        public Sprite Freeze;
        public Sprite ImpulseBomb;
        public Sprite TimeWarp;
        public Sprite ShipBoost;
    }
}
