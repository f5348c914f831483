/*
 * Shows a modal dialog with a title, a message, one icon and a chosen set of buttons, and reports
 * the closing button through a callback. Show builds the icon and button lookup tables on first
 * use and closes any dialog already open. It then resets every element, sets the default button
 * texts and slides the dialog in. The stored flags and callback are read later by Close, which
 * restores the time scale and calls the callback after the slide-out ends.
 */
namespace Assets.Scripts.AppServices
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UI;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityFramework;
	using UnityFramework.API;
	using UnityFramework.Extensions;

	public class MessageBox : ApplicationScript<GameApplication, GameManager>, IMessageBox
	{
		private Boolean _stopTime;
		private Boolean _cancellable;
		private Action<MessageBoxButton> _closed;
		private Dictionary<MessageBoxIcon, Image> _icons;
		private Dictionary<MessageBoxButton, Button> _buttons;

		public GameObject Viewer;
		public SlideController Dialog;
		public Text Title;
		public Text Message;
		public Image IconInfo;
		public Image IconQuestion;
		public Image IconSuccess;
		public Image IconWarning;
		public Image IconError;
		public Button ButtonCancel;
		public Button ButtonOk;
		public Button ButtonYes;
		public Button ButtonNo;

		public void OnScreenOverlayClick()
		{
			if (_cancellable)
				Close(MessageBoxButton.Cancel);
		}

		public void OnButtonClick(Int32 id)
		{
			Application.SoundManager.Play(Sound.ButtonClick);
			// Ids outside the MessageBoxButton values are treated as Cancel.
			var button = Enum.IsDefined(typeof(MessageBoxButton), id) ? (MessageBoxButton) id : MessageBoxButton.Cancel;
			Close(button);
		}

		public void Show(String title, 
			String message, 
			MessageBoxIcon icon,
			MessageBoxButton[] buttons,
			ResourceString[] buttonTexts,
			Boolean stopTime,
			Boolean cancellable,
			Action<MessageBoxButton> closed)
		{
			Initialize();

			// Close runs before the fields below are replaced, so it restores the time scale
			// according to the previous dialog's stop flag.
			if (Viewer.activeSelf)
				Close(MessageBoxButton.Cancel);

			_stopTime = stopTime;
			_closed = closed;
			_cancellable = cancellable;

			// Clear all.

			Clear();

			// Localize.

			Localize();

			// Show.

			Viewer.SetActive(true);
			// Time is frozen only in the completion callback, after the slide-in has finished.
			Dialog.Show(() =>
			{
				if (_stopTime)
					Time.timeScale = 0;
			});

			Application.SoundManager.Play(Sound.DialogSwishIn);

            // Set values.

            Title.text = title;
			Message.text = message;
			_icons[icon].gameObject.SetActive(true);
			// Cancel's visibility follows the cancellable flag alone, whether or not Cancel is in
			// the buttons array.
			_buttons[MessageBoxButton.Cancel].gameObject.SetActive(_cancellable);

			// Custom texts apply only when their count matches the buttons, with text i going to
			// buttons[i]. Otherwise the defaults set by Localize remain.
			if (buttonTexts != null && buttonTexts.Length == buttons.Length)
			{
				var language = GameManager.Settings.Language;

				for (var i = 0; i < buttonTexts.Length; i++)
					Localization.Localize(language, buttonTexts[i], _buttons[buttons[i]]);
			}

			// Set visibility.

			var x = 260;

			// Reversing places the last button at x=260 and each earlier one 170 units to the
			// left. For {Yes, No}, No is at 260 and Yes at 90. Cancel is skipped and takes no
			// slot.
			buttons.Reverse().ForEach(button =>
			{
				if (button == MessageBoxButton.Cancel)
					return;

				_buttons[button].transform.localPosition = new Vector3(x, _buttons[button].transform.localPosition.y, 0f);
				_buttons[button].gameObject.SetActive(true);

				x -= 170;
			});
		}

		/// <summary>
		/// These overloads pass no custom texts. Unless they take the flags as arguments, time
		/// keeps running and the dialog can be cancelled.
		/// </summary>
		public void Show(String title, 
			String message,
			MessageBoxIcon icon,
			MessageBoxButton[] buttons,
			Action<MessageBoxButton> closed)
		{ Show(title, message, icon, buttons, null, false, true, closed); }

		public void Show(String title,
			String message,
			MessageBoxIcon icon,
			MessageBoxButton[] buttons,
			Boolean stopTime,
			Boolean cancellable,
			Action<MessageBoxButton> closed)
		{ Show(title, message, icon, buttons, null, stopTime, cancellable, closed); }

		public void Show(String title,
			String message,
			MessageBoxIcon icon,
			MessageBoxButton button,
			Boolean stopTime,
			Action<MessageBoxButton> closed)
		{ Show(title, message, icon, new [] { button }, null, stopTime, true, closed); }

		public void Show(String title,
			String message,
			MessageBoxIcon icon,
			MessageBoxButton button,
			Action<MessageBoxButton> closed)
		{ Show(title, message, icon, new [] { button }, null, false, true, closed); }

		public void Close() { Close(MessageBoxButton.Cancel); }

		public Boolean IsVisible { get { return Viewer.activeSelf; } }

		/// <summary>
		/// The tables are built once, on the first Show, and later calls return early.
		/// </summary>
		private void Initialize()
		{
			if (_icons != null)
				return;

			_icons = new Dictionary<MessageBoxIcon, Image>
			{
				{ MessageBoxIcon.Info, IconInfo },
				{ MessageBoxIcon.Question, IconQuestion },
				{ MessageBoxIcon.Success, IconSuccess },
				{ MessageBoxIcon.Warning, IconWarning },
				{ MessageBoxIcon.Error, IconError },
			};

			_buttons = new Dictionary<MessageBoxButton, Button>
			{
				{ MessageBoxButton.Cancel, ButtonCancel },
				{ MessageBoxButton.No, ButtonNo },
				{ MessageBoxButton.Ok, ButtonOk },
				{ MessageBoxButton.Yes, ButtonYes },
			};
		}

		private void Localize()
		{
			var language = GameManager.Settings.Language;

			Localization.Localize(language, ResourceStrings.No, ButtonNo);
			Localization.Localize(language, ResourceStrings.Ok, ButtonOk);
			Localization.Localize(language, ResourceStrings.Yes, ButtonYes);
		}
		
		/// <summary>
		/// The time scale is restored at once, but the viewer is deactivated and the callback runs
		/// only when the hide animation completes.
		/// </summary>
		private void Close(MessageBoxButton button)
		{
			if (_stopTime)
				Time.timeScale = 1;

			Dialog.Hide(() =>
			{
				Viewer.SetActive(false);

				if (_closed != null)
					_closed(button);
			});

			Application.SoundManager.Play(Sound.DialogSwishOut);
		}

		/// <summary>
		/// Every icon and button is hidden here, so Show only has to activate the ones it needs.
		/// </summary>
		private void Clear()
		{
			Title.text = String.Empty;
			Message.text = String.Empty;

			_icons.Values.ForEach(image => image.gameObject.SetActive(false));
			_buttons.Values.ForEach(button => button.gameObject.SetActive(false));
		}
	}
}
