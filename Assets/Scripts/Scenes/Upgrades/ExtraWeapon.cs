/*
 * Drives the extra-weapon panel, whose two halves slide in from the screen edges and back. Clicks
 * only set a moving flag; Update eases both halves between positions worked out once in
 * SetupPosition and switches the background overlay. A coroutine checks every half second whether
 * the closed panel should pulse, while buffer and language events update the labels.
 */
using System.Collections;
using System.Linq;
using Assets.Scripts.Effects;
using Assets.Scripts.Helpers;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;

namespace Assets.Scripts.Scenes.Upgrades
{
	public class ExtraWeapon : ApplicationScript<GameApplication, GameManager>
	{
		[System.Serializable]
		public struct Part
		{
			public RectTransform Transform;
			public ImagePulseEffect PulseEffect;
		}

		/// <summary>
		/// Min is the off-screen resting x and Max the open x.
		/// </summary>
		private MinMaxValue<float> _leftPartPosition;
		private MinMaxValue<float> _rightPartPosition;

		/// <summary>
		/// Panel state: _visible tells the slide direction, _moving whether a slide is running and
		/// _time the eased progress.
		/// </summary>
		private bool _visible;
		private bool _moving;
		private float _time;

		public Canvas Canvas;
		public GameObject BackgroundOverlay;
		public Part LeftPart;
		public Part RightPart;

		public Text Buffer;
		public Text Available;

		public ExtraWeaponItem[] Items;

		public void OnOpenButtonClick()
		{
			SwitchState();
		}

		public void OnBackgroundOverlayClick()
		{
			SwitchState();
		}

		private void OnEnable()
		{
			GameManager.Settings.LanguageChanged += Localize;
			GameManager.Progress.ExtraWeaponBufferChanged += Refresh;
		}

		private void OnDisable()
		{
			GameManager.Settings.LanguageChanged -= Localize;
			GameManager.Progress.ExtraWeaponBufferChanged -= Refresh;
		}

		private void Start()
		{
			SetupPosition();

			Localize();
			Refresh();

			BackgroundOverlay.SetActive(false);

			StartCoroutine(WatchItemsCoroutine());
		}

		private void Update()
		{
			if (!_moving)
			{
				return;
			}

			if (!_visible)
			{
				// The overlay appears as soon as opening starts, so outside clicks can close the
				// panel.
				BackgroundOverlay.SetActive(true);

				// Compares magnitudes and stops within 0.1 of the target; SmoothStep clamps
				// progress at 1, so the target is reached after about 0.2 s at speed 5.
				if (Mathf.Abs(Mathf.Abs(LeftPart.Transform.localPosition.x) - Mathf.Abs(_leftPartPosition.Max)) > 0.1f)
				{
					_time += Time.deltaTime * 5f;
					LeftPart.Transform.localPosition = new Vector2(Mathf.SmoothStep(_leftPartPosition.Min, _leftPartPosition.Max, _time), 0f);
					RightPart.Transform.localPosition = new Vector2(Mathf.SmoothStep(_rightPartPosition.Min, _rightPartPosition.Max, _time), 0f);
				}
				else
				{
					_visible = true;
					_moving = false;
				}
			}
			else
			{
				if (Mathf.Abs(Mathf.Abs(LeftPart.Transform.localPosition.x) - Mathf.Abs(_leftPartPosition.Min)) > 0.1f)
				{
					// Closing runs faster, about 0.125 s.
					_time += Time.deltaTime * 8f;
					LeftPart.Transform.localPosition = new Vector2(Mathf.SmoothStep(_leftPartPosition.Max, _leftPartPosition.Min, _time), 0f);
					RightPart.Transform.localPosition = new Vector2(Mathf.SmoothStep(_rightPartPosition.Max, _rightPartPosition.Min, _time), 0f);
				}
				else
				{
					_visible = false;
					_moving = false;

					// The overlay goes away only after the halves are fully out.
					BackgroundOverlay.SetActive(false);
				}
			}
		}

		private void Localize()
		{
			Localization.Localize(GameManager.Settings.Language, ResourceStrings.Available, Available);
		}

		private void Refresh()
		{
			Buffer.text = GameManager.Progress.ExtraWeaponBuffer.ToString();
		}

		private void SetupPosition()
		{
			var width = ((RectTransform)Canvas.transform).sizeDelta.x;
			var partWidth = LeftPart.Transform.sizeDelta.x;
			// Starts each half just beyond its canvas edge. With width 1280 and part width 200,
			// offset is 740, so left moves from -740 to -90 and right from 740 to 340.
			var offset = width / 2 + partWidth / 2;

			_leftPartPosition = new MinMaxValue<float>(-offset, -offset + 650f);
			_rightPartPosition = new MinMaxValue<float>(offset, offset - 400f);

			LeftPart.Transform.localPosition = new Vector2(_leftPartPosition.Min, 0f);
			RightPart.Transform.localPosition = new Vector2(_rightPartPosition.Min, 0f);
		}

		/// <summary>
		/// Direction comes from _visible, so a call during a slide restarts that slide from its
		/// start value.
		/// </summary>
		private void SwitchState()
		{
			_time = 0f;
			_moving = true;
		}

		private IEnumerator WatchItemsCoroutine()
		{
			while (true)
			{
				// Pulses only while closed and while some item asks for the button highlight.
				var highlightButton = !_visible && Items.Any(item => item.HighlightButton);
				if (highlightButton)
				{
					LeftPart.PulseEffect.Enable();
					RightPart.PulseEffect.Enable();
				}
				else
				{
					LeftPart.PulseEffect.Disable();
					RightPart.PulseEffect.Disable();
				}

				yield return new WaitForSeconds(0.5f);
			}
		}
	}
}
