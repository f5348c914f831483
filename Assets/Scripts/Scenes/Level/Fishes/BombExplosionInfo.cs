/*
 * Carries a bomb explosion's position for fish groups to test their distance against.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.Level.Fishes
{
    public class BombExplosionInfo
    {
        public Vector3 Position { get; set; }
    }
}
