/*
 * Fits the scene's boundary colliders to the canvas width at start. Air walls run at each edge
 * from y 100 to 360. The water surface edge lies at y 190 and reaches 300 past each side. The
 * water side boxes sit 10 outside each edge at y -87. WaterBottom is left unchanged.
 */
using UnityEngine;
using UnityFramework;

namespace Assets.Scripts.Scenes.Level
{
	public class Colliders : ApplicationScript
	{
		public Canvas Canvas;
		public EdgeCollider2D AirLeft;
		public EdgeCollider2D AirRight;
		public EdgeCollider2D WaterTop;
		public BoxCollider2D WaterBottom;
		public BoxCollider2D WaterLeft;
		public BoxCollider2D WaterRight;

		private void Start()
		{
			var canvasSize = ((RectTransform) Canvas.transform).sizeDelta;

			const float airBottomBound = 100;
			AirLeft.points = new[] {new Vector2(-canvasSize.x/2, airBottomBound), new Vector2(-canvasSize.x/2, 360)};
			AirRight.points = new[] {new Vector2(canvasSize.x/2, airBottomBound), new Vector2(canvasSize.x/2, 360)};

			const float waterTopBound = 190;
			WaterTop.points = new[] {new Vector2(-canvasSize.x/2 - 300, waterTopBound), new Vector2(canvasSize.x/2 + 300, waterTopBound)};

			const float waterFloorDeltaX = 10;
			const float waterFloorOffsetY = -87;
			WaterLeft.offset = new Vector2(-canvasSize.x/2 - waterFloorDeltaX, waterFloorOffsetY);
			WaterRight.offset = new Vector2(canvasSize.x/2 + waterFloorDeltaX, waterFloorOffsetY);
		}
	}
}
