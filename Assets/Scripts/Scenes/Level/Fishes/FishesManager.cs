/*
 * Spawns background fish groups once at Start, scaled by the graphics quality setting. Low gives
 * none, and Medium gives one group each of two medium species. Max gives 2 or 3 of each medium
 * species plus 0 or 1 big group, because integer Random.Range excludes its maximum. Any other
 * quality value leaves the list empty. Awake must create the factory before Start uses it.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityFramework;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes.Level.Fishes
{
    public class FishesManager : ApplicationScript<GameApplication, GameManager>
    {
        private FishGroupFactory _fishGroupFactory;

        public Canvas BackgroundCanvas;

        #region MonoBehaviour

        private void Awake()
        {
            _fishGroupFactory = new FishGroupFactory();
        }

        private void Start()
        {
            SpawnFishes();
        }

        #endregion

        #region Private methods

        private void SpawnFishes()
        {
            var graphicsQuality = GameManager.Settings.GraphicsQuality;

            if (graphicsQuality == GraphicsQuality.Low)
            {
                return;
            }

            var fishInfo = new List<FishInfo>();

            if (graphicsQuality == GraphicsQuality.Medium)
            {
                fishInfo.Add(new FishInfo(FishId.Medium1, 1, true));
                fishInfo.Add(new FishInfo(FishId.Medium2, 1, true));
            }

            if (graphicsQuality == GraphicsQuality.Max)
            {
                fishInfo.Add(new FishInfo(FishId.Medium1, Random.Range(2, 4), true));
                fishInfo.Add(new FishInfo(FishId.Medium2, Random.Range(2, 4), true));
                fishInfo.Add(new FishInfo(FishId.Big1, Random.Range(0, 2), true));
            }

            while (fishInfo.Any())
            {
                // Each entry is removed once taken, so every species is processed once, in random
                // order, and the loop ends when the list is empty.
                var current = fishInfo.Random();

                fishInfo.Remove(current);

                for (var i = 0; i < current.Count; i++)
                {
                    // Every entry is created with Controlled true; an entry with false would spawn
                    // nothing.
                    if (current.Controlled)
                    {
                        // Random.value > 0.8 gives each group about a 20% chance to start aside at
                        // its off-screen target.
                        _fishGroupFactory.Create(BackgroundCanvas, current.FishId, Random.value > 0.8f);
                    }
                }
            }
        }

        #endregion

        #region Sub types

        /// <summary>
        /// An immutable spawn request giving the species, the number of groups and whether they are
        /// controlled.
        /// </summary>
        private class FishInfo
        {
            public FishInfo(FishId fishId, int count, bool controlled)
            {
                FishId = fishId;
                Count = count;
                Controlled = controlled;
            }

            public FishId FishId { get; private set; }

            public int Count { get; private set; }

            public bool Controlled { get; private set; }
        }

        #endregion
    }
}
