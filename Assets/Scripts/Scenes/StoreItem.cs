/*
 * Holds one store entry: Initialize sets its text, price, interactivity and pulse highlight and
 * stores the callback that OnClick invokes with the item's Id.
 */
using System;
using Assets.Scripts.Effects;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

namespace Assets.Scripts.Scenes
{
	public class StoreItem : ApplicationScript<GameApplication>
	{
		private Action<string> _onClick;

		public string Id;

		public Text InfoText;

		public Text PriceText;

		public Button Button;

		public void Initialize(string info, string price, bool available, bool highlight, Action<string> onClick)
		{
			_onClick = onClick;

			InfoText.text = info;
			PriceText.text = price;
			Button.interactable = available;

			// The pulse runs only on items that can be bought and are highlighted; items without
			// the effect skip this.
			var pulse = InfoText.GetComponent<TextPulseEffect>();
			if (pulse != null)
			{
				pulse.enabled = available && highlight;
			}
		}

		public void OnClick()
		{
			// Throws if called before Initialize has set the callback.
			_onClick(Id);
		}
	}
}
