/*
 * Pins the left and right buttons 60 units from the canvas edges; a 1280-wide canvas puts them at
 * x = -580 and 580.
 */
using UnityEngine;
using UnityFramework;

namespace Assets.Scripts.Scenes.Upgrades
{
	public class Buttons : ApplicationScript
	{
		private const float Offset = 60f;

		public Canvas Canvas;

		public RectTransform LeftButton;
		public RectTransform RightButton;

		private void Start()
		{
			var size = ((RectTransform)Canvas.transform).sizeDelta;

			LeftButton.localPosition = new Vector2(-size.x / 2 + Offset, 0f);
			RightButton.localPosition = new Vector2(size.x / 2 - Offset, 0f);
		}
	}
}
