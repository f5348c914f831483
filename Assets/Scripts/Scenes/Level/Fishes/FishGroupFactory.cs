/*
 * Builds one fish group: a RectTransform container named after the species under the canvas, with
 * a FishGroupController prefab instantiated inside it. The controller is activated with that
 * container as the parent of its fish, then kept in a list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityFramework.Utilities;

namespace Assets.Scripts.Scenes.Level.Fishes
{
    public class FishGroupFactory
    {
        private readonly List<FishGroupController> _controllers = new List<FishGroupController>();

        public void Create(Canvas canvas, FishId fishId, bool aside)
        {
            var fishGroupObj = new GameObject("FishGroup_" + fishId);

            fishGroupObj.AddComponent<RectTransform>();
            fishGroupObj.transform.SetParent(canvas.transform, false);

            var controller = UnityFramework.Utilities.Prefab.Instantiate<FishGroupController>("Prefabs/FishGroupController",
                fishGroupObj.transform, false);

            controller.Activate(fishGroupObj.transform, fishId, aside);
            _controllers.Add(controller);
        }
    }
}
