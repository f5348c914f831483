/*
 * Forwards the overlay click to subscribers; with none it does nothing.
 */
using System;
using UnityFramework;

namespace Assets.Scripts.Scenes.Upgrades
{
	public class BackgroundOverlay : ApplicationScript
	{
		public event Action Click;

		public void OnClick()
		{
			if (Click != null)
			{
				Click();
			}
		}
	}
}
