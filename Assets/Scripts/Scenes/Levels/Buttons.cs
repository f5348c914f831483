/*
 * Once, at Start, places LeftButton Offset units in from the canvas's left edge, centred
 * vertically. For example, an 800-wide canvas gives x = -400 + 60 = -340.
 */
using UnityEngine;
using UnityFramework;

namespace Assets.Scripts.Scenes.Levels
{
	public class Buttons : ApplicationScript
	{
		private const float Offset = 60.0f;

		// ReSharper disable InconsistentNaming
		public Canvas Canvas;
		public RectTransform LeftButton;
		// ReSharper restore InconsistentNaming

		private void Start()
		{
			var size = ((RectTransform) Canvas.transform).sizeDelta;
			LeftButton.localPosition = new Vector2(-size.x / 2.0f + Offset, 0.0f);
		}
	}
}
