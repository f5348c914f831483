using System;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework;
using UnityFramework.API;

namespace Assets.Scripts.Scenes
{
	// Asks the player (in an EU country) for consent to personalised ads; the answer, Yes or No, goes to the callback.
	public class GdprConsentDialog : ApplicationScript<GameApplication, GameManager>
	{
		private Action<MessageBoxButton> _closed;

		public GameObject Viewer;
		public SlideController Dialog;
		public Button ButtonYes;
		public Button ButtonNo;

		public bool IsVisible { get { return Viewer.activeSelf; } }

		public void OnButtonClick(int id)
		{
			Application.SoundManager.Play(Sound.ButtonClick);

			// Anything but a clear Yes is no consent
			var button = id == (int)MessageBoxButton.Yes ? MessageBoxButton.Yes : MessageBoxButton.No;
			Close(button);
		}

		public void Show(Action<MessageBoxButton> closed)
		{
			// A later Show replaces the callback, so only the last caller gets the answer.
			_closed = closed;

			Viewer.SetActive(true);
			Dialog.Show();

			// The button texts are found once the dialog is active
			Localize();

			Application.SoundManager.Play(Sound.DialogSwishIn);
		}

		private void Start()
		{
			// Hidden at start, so nothing is visible until Show is called.
			Viewer.SetActive(false);
		}

		private void Localize()
		{
			var language = GameManager.Settings.Language;

			Localization.Localize(language, ResourceStrings.Yes, ButtonYes);
			Localization.Localize(language, ResourceStrings.No, ButtonNo);
		}

		private void Close(MessageBoxButton button)
		{
			// The callback runs after the hide animation, once the viewer is off. The swish sound
			// plays at once.
			Dialog.Hide(() =>
			{
				Viewer.SetActive(false);

				if (_closed != null)
				{
					_closed(button);
				}
			});

			Application.SoundManager.Play(Sound.DialogSwishOut);
		}
	}
}
