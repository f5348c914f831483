/*
 * Turns on-screen button presses and, in acceleration mode, device tilt into events for the level.
 * At Start it places the side panels by canvas width and shows locked sprites for parts and extra
 * weapons that progress has not unlocked. In tilt mode it also hides the move buttons and moves
 * the left bomb button into their slot. Extra weapon clicks spend one saved charge before they
 * raise their event. The mega bomb button explodes an armed active mega bomb, and otherwise
 * launches one. A coroutine polls every 0.2 seconds so the button pulses while a mega bomb exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes.Level
{
	public class Buttons : ApplicationScript<GameApplication, GameManager>
	{
		private const float Offset = 100f;
		/// <summary>
		/// Tilt below this magnitude on the x axis counts as no movement.
		/// </summary>
		private float _threshold = .075f;

		private ControlMode _controlMode;
		private Movement _movement = Movement.None;

		private Color _megaBombButtonDefaultColor;
		private Dictionary<bool, Color[]> _megaBombButtonPulseColors;
		private Effects.ImagePulseEffect _megaBombImagePulseEffect;

		public event Action MoveRightButtonDown;
		public event Action MoveRightButtonUp;
		public event Action MoveLeftButtonDown;
		public event Action MoveLeftButtonUp;
		public event Action BombRightButtonClick;
		public event Action BombLeftButtonClick;
		public event Action ShieldButtonClick;
		public event Action MegaBombButtonClick;
		public event Action ImpulseBombButtonClick;
		public event Action FreezeButtonClick;
		public event Action ShipBoostButtonClick;
		public event Action TimeWarpButtonClick;
		public Canvas Canvas;
		public RectTransform LeftPanel;
		public RectTransform RightPanel;
		public Sprite LockedImage;
		public Image ShieldButtonImage;
		public Image MegaBombButtonImage;
		public Sprite ExtraWeaponLockedRightImage;
		public Sprite ExtraWeaponLockedLeftImage;
		public ExtraWeaponButton ExtraWeaponFreeze;
		public ExtraWeaponButton ExtraWeaponImpulseBomb;
		public ExtraWeaponButton ExtraWeaponShipBoost;
		public ExtraWeaponButton ExtraWeaponTimeWrap;
		public Button MoveLeftButton;
		public Button MoveRightButton;
		public Button BombLeftButton;
		public Button BombRightButton;

		/// <summary>
		/// id is the int value of Movement: 0 for right and 1 for left. Any other id raises no
		/// event.
		/// </summary>
		public void OnMovementButtonDown(int id)
		{
			switch (id)
			{
				case (int) Movement.Right:
					Notify(MoveRightButtonDown);
					break;
				case (int) Movement.Left:
					Notify(MoveLeftButtonDown);
					break;
			}
		}

		public void OnMovementButtonUp(int id)
		{
			switch (id)
			{
				case (int) Movement.Right:
					Notify(MoveRightButtonUp);
					break;
				case (int) Movement.Left:
					Notify(MoveLeftButtonUp);
					break;
			}
		}

		public void OnBombButtonClick(int id)
		{
			switch (id)
			{
				case (int)Movement.Right:
					Notify(BombRightButtonClick);
					break;
				case (int)Movement.Left:
					Notify(BombLeftButtonClick);
					break;
			}
		}

		public void OnShieldButtonClick()
		{
			Notify(ShieldButtonClick);
		}

		/// <summary>
		/// While a mega bomb is active, a press explodes it if it is armed and otherwise is
		/// ignored. A new launch is only requested when no mega bomb is active.
		/// </summary>
		public void OnMegaBombButtonClick()
		{
			var megaBomb = MegaBomb.FindActiveInstance();
			if (megaBomb != null)
			{
				if (megaBomb.Armed)
					megaBomb.Explode();
				return;
			}
			Notify(MegaBombButtonClick);
			UpdateMegaBombButton();
		}


		public void OnImpulseBombButtonClick()
		{
			ExtraWeaponButtonClick(ExtraWeaponId.ImpulseBomb);
		}

		public void OnFreezeButtonClick()
		{
			ExtraWeaponButtonClick(ExtraWeaponId.Freeze);
		}

		public void OnShipBoostButtonClick()
		{
			ExtraWeaponButtonClick(ExtraWeaponId.Boost);
		}

		public void OnTimeWarpButtonClick()
		{
			ExtraWeaponButtonClick(ExtraWeaponId.TimeWarp);
		}

		private void Start()
		{
			// Each panel sits 100 units inside its canvas edge; for a canvas 1280 wide, the left
			// panel is at -540 and the right panel at 540.
			var canvasSize = ((RectTransform) Canvas.transform).sizeDelta;
			LeftPanel.localPosition = new Vector2(-canvasSize.x/2f + Offset, 0f);
			RightPanel.localPosition = new Vector2(canvasSize.x/2f - Offset, 0f);

			var shieldPartIsAvailable = Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.Shield, GameManager.Progress);
			if (!shieldPartIsAvailable)
				ShieldButtonImage.sprite = LockedImage;

			var megaBombPartIsAvailable = Specification.UpgradePart.IsPartAvailable(UpgradePartTypeId.MegaBomb, GameManager.Progress);
			if (!megaBombPartIsAvailable)
				MegaBombButtonImage.sprite = LockedImage;

			// Without an accelerometer, buttons are forced whatever the saved setting.
			_controlMode = SystemInfo.supportsAccelerometer ? GameManager.Settings.ControlMode : ControlMode.Buttons;

			// Workaround for pulsing mega bomb button
			_megaBombButtonDefaultColor = "#FFFFFFA0".ToColor();
			// The colors are keyed by megaBomb.Armed, and UpdateMegaBombButton picks the pair for
			// the current state.
			_megaBombButtonPulseColors = new Dictionary<bool, Color[]>
			{
				{false, new[] {"#C5AF00A0".ToColor(), "#FFE300A0".ToColor()}},
				{true, new[] {"#2AAE1FA0".ToColor(), "#13FF00A0".ToColor()}},
			};
			MegaBombButtonImage.color = _megaBombButtonDefaultColor;
			_megaBombImagePulseEffect = MegaBombButtonImage.GetComponent<Effects.ImagePulseEffect>();
			_megaBombImagePulseEffect.enabled = false;

			SetupExtraWeaponButtons();

			AdjustButtons();
			// The mega bomb button is watched only when its part is available. A locked button
			// never pulses.
			if (megaBombPartIsAvailable)
				StartCoroutine(WatchMegaBombCoroutine());
		}

		/// <summary>
		/// Tilt is turned into the same down and up calls the buttons make. For example, x = 0.2
		/// while moving left sends left-up and then right-down, and x falling to 0.05 sends
		/// right-up and resets to None.
		/// </summary>
		private void Update()
		{
			if (_controlMode != ControlMode.Acceleration)
				return;

			if (Mathf.Abs(Input.acceleration.x) > _threshold)
			{
				var newMovement = Input.acceleration.x > 0f ? Movement.Right : Movement.Left;
				if (_movement == newMovement)
					return;
				if (_movement != Movement.None)
					OnMovementButtonUp((int) _movement);
				OnMovementButtonDown((int) newMovement);
				_movement = newMovement;
			}
			else
			{
				if (_movement == Movement.None)
					return;
				OnMovementButtonUp((int) _movement);
				_movement = Movement.None;
			}
		}

		/// <summary>
		/// In tilt mode the move buttons are hidden, and the left bomb button is reparented and
		/// moved into the move-left button's position.
		/// </summary>
		private void AdjustButtons()
		{
			if (_controlMode != ControlMode.Acceleration)
				return;
			MoveLeftButton.SetActive(false);
			MoveRightButton.SetActive(false);
			var bombLeftButtonTransform = BombLeftButton.GetComponent<RectTransform>();
			var moveLeftButtonTransform = MoveLeftButton.GetComponent<RectTransform>();
			bombLeftButtonTransform.parent = moveLeftButtonTransform.parent;
			bombLeftButtonTransform.localPosition = moveLeftButtonTransform.localPosition;
		}

		private IEnumerator WatchMegaBombCoroutine()
		{
			while (true)
			{
				yield return new WaitForSeconds(.2f);
				UpdateMegaBombButton();
			}
		}

		/// <summary>
		/// The pulse effect tints the button while it is enabled. When the effect is turned off,
		/// the default color is restored.
		/// </summary>
		private void UpdateMegaBombButton()
		{
			var megaBomb = MegaBomb.FindActiveInstance();
			if (megaBomb != null)
			{
				_megaBombImagePulseEffect.Color1 = _megaBombButtonPulseColors[megaBomb.Armed][0];
				_megaBombImagePulseEffect.Color2 = _megaBombButtonPulseColors[megaBomb.Armed][1];
				_megaBombImagePulseEffect.enabled = true;
			}
			else
			{
				_megaBombImagePulseEffect.enabled = false;
				MegaBombButtonImage.color = _megaBombButtonDefaultColor;
			}
		}

		private void SetupExtraWeaponButtons()
		{
			SetupExtraWeaponButton(ExtraWeaponFreeze, ExtraWeaponId.Freeze);
			SetupExtraWeaponButton(ExtraWeaponImpulseBomb, ExtraWeaponId.ImpulseBomb);
			SetupExtraWeaponButton(ExtraWeaponShipBoost, ExtraWeaponId.Boost);
			SetupExtraWeaponButton(ExtraWeaponTimeWrap, ExtraWeaponId.TimeWarp);
		}

		/// <summary>
		/// A locked weapon hides its count text. Freeze and ImpulseBomb get the right-hand locked
		/// sprite, and Boost and TimeWarp the left-hand one.
		/// </summary>
		private void SetupExtraWeaponButton(ExtraWeaponButton extraWeapon, ExtraWeaponId extraWeaponId)
		{
			var isAvailable = Specification.ExtraWeapon.IsAvailable(extraWeaponId, GameManager.Progress);
			if (isAvailable)
			{
				extraWeapon.Text.text = GameManager.Progress.GetExtraWeaponCount(extraWeaponId).ToString();
			}
			else
			{
				extraWeapon.Text.SetActive(false);
				extraWeapon.Image.sprite = (extraWeaponId == ExtraWeaponId.Freeze || extraWeaponId == ExtraWeaponId.ImpulseBomb)
					? ExtraWeaponLockedRightImage
					: ExtraWeaponLockedLeftImage;
			}
		}

		/// <summary>
		/// A locked weapon, or one with a count of 0, raises nothing. Otherwise one charge is taken
		/// and saved, the labels are refreshed, and the event for that weapon is raised.
		/// </summary>
		private void ExtraWeaponButtonClick(ExtraWeaponId extraWeaponId)
		{
			var isAvailable = Specification.ExtraWeapon.IsAvailable(extraWeaponId, GameManager.Progress);
			if (!isAvailable)
				return;

			var extraWeaponCount = GameManager.Progress.GetExtraWeaponCount(extraWeaponId);
			if (extraWeaponCount > 0)
			{
				extraWeaponCount--;
				GameManager.Progress.SetExtraWeaponCount(extraWeaponId, extraWeaponCount);
				GameManager.Progress.Save();
				SetupExtraWeaponButtons();
				switch (extraWeaponId)
				{
					case ExtraWeaponId.Freeze:
						Notify(FreezeButtonClick);
						break;
					case ExtraWeaponId.ImpulseBomb:
						Notify(ImpulseBombButtonClick);
						break;
					case ExtraWeaponId.TimeWarp:
						Notify(TimeWarpButtonClick);
						break;
					case ExtraWeaponId.Boost:
						Notify(ShipBoostButtonClick);
						break;
					default:
						throw new ArgumentOutOfRangeException("extraWeaponId", extraWeaponId, null);
				}
			}
		}

		/// <summary>
		/// Raising an event with no subscribers does nothing.
		/// </summary>
		private void Notify(Action action)
		{
			if (action != null)
				action();
		}

		/// <summary>
		/// Right and Left match the ids the UI passes in. None is only used for tilt state.
		/// </summary>
		private enum Movement
		{
			Right = 0,
			Left = 1,
			None = 2
		};
	}
}
