/*
 * Shows a modal text prompt and reports the pressed button and the entered text to a callback.
 * Show stores the callback, clears and fills the field with a 200-character limit and starts the
 * slide-in. Every close path goes through Close(button), which calls the callback only after the
 * slide-out finishes, with the field's text at that moment.
 */
using System;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.API;

namespace Assets.Scripts.Scenes
{
	public class TextInputDialog : ApplicationScript<GameApplication, GameManager>
	{
		private Action<MessageBoxButton, string> _closed;

		public GameObject Viewer;

		public SlideController Dialog;

		public Text Title;
		public Text Length;
		public InputField InputField;
		public Button ButtonCancel;
		public Button ButtonOk;

		public bool IsVisible { get { return Viewer.activeSelf; } }

		public void OnButtonClick(int id)
		{
			Application.SoundManager.Play(Sound.ButtonClick);

			// Ids outside MessageBoxButton fall back to Cancel.
			var button = Enum.IsDefined(typeof(MessageBoxButton), id) ? (MessageBoxButton)id : MessageBoxButton.Cancel;
			Close(button);
		}

		public void OnValueChanged()
		{
			// Displays "count/limit", for example "12/200".
			Length.text = string.Format("{0}/{1}", InputField.text.Length, InputField.characterLimit);
		}

		public void Show(string title, string text, Action<MessageBoxButton, string> closed)
		{
			// An already open prompt is first closed as Cancel before the new one takes over.
			if (Viewer.activeSelf)
			{
				Close(MessageBoxButton.Cancel);
			}

			_closed = closed;

			Localize();
			Clear();

			Viewer.SetActive(true);

			Dialog.Show();
			Application.SoundManager.Play(Sound.DialogSwishIn);

			Title.text = title;
			InputField.characterLimit = 200;
			InputField.text = text;
			Length.text = string.Format("{0}/{1}", InputField.text.Length, InputField.characterLimit);
		}

		public void Close()
		{
			Close(MessageBoxButton.Cancel);
		}

		private void Localize()
		{
			var language = GameManager.Settings.Language;

			Localization.Localize(language, ResourceStrings.Ok, ButtonOk);
			Localization.Localize(language, ResourceStrings.Cancel, ButtonCancel);
		}

		private void Clear()
		{
			InputField.text = string.Empty;
		}

		private void Close(MessageBoxButton button)
		{
			// The callback reads InputField.text when the hide completes, not when the button was
			// pressed.
			Dialog.Hide(() =>
			{
				Viewer.SetActive(false);

				if (_closed != null)
				{
					_closed(button, InputField.text);
				}
			});

			Application.SoundManager.Play(Sound.DialogSwishOut);
		}
	}
}
