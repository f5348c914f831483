/*
 * Gathers prefab path strings in one static class, each under the Prefabs folder, so code can use
 * a field name instead of repeating the literal.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public static class Prefab
    {
        /// <summary>
        /// These fields are static but not readonly, so an assignment anywhere changes the path for
        /// every later reader.
        /// </summary>
        public static string Bomb = "Prefabs/Bomb";
        public static string Rocket = "Prefabs/Rocket";
        public static string Reward = "Prefabs/Reward";
        public static string SmallSubmarine = "Prefabs/SmallSubmarine";
        public static string MediumSubmarine = "Prefabs/MediumSubmarine";
        public static string LargeSubmarine = "Prefabs/LargeSubmarine";
        public static string HugeSubmarine = "Prefabs/HugeSubmarine";
        public static string BombsBarBomb = "Prefabs/BombsBarBomb";
        public static string LevelInfoView = "Prefabs/LevelInfoView";
    }
}
