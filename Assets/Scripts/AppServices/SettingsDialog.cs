/*
 * Show copies the saved game settings into six pending fields. Each click handler then changes one
 * field and calls Changed, which plays the click sound and redraws the marks and button texts
 * through Refresh. Close(Save) writes the pending values back and saves them before the slide-out
 * starts. Every other close discards them, because the next Show reloads them from the settings.
 * The Viewer object is turned off only when the hide animation ends, and an EnterCode close opens
 * the code input at that point.
 */
namespace Assets.Scripts.AppServices
{
	using System;
	using Assets.Scripts.Helpers;
	using UI;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityFramework;
	using UnityFramework.API;

	// The game settings: the values chosen on the dialog stay pending until Save writes them to the game settings.
	// Each choice shows its mark (one per value of its enum, in the enum's order); music and sound show an Off mark.
	public class SettingsDialog : ApplicationScript<GameApplication, GameManager>, ISettingsDialog
	{
		/// <summary>
		/// Opened by the NewVersion button; the dialog stays open.
		/// </summary>
		private const String StoreUrl = "market://details?id=com.teltanor.seabattle.game";

		/// <summary>
		/// Pending values: they are overwritten on each Show and reach GameManager.Settings only
		/// through Save.
		/// </summary>
		private Language _language;
		private Boolean _music;
		private Boolean _sound;
		private TimeOfDaySettings _timeOfDay;
		private GraphicsQuality _graphicsQuality;
		private ControlMode _controlMode;

		public GameObject Viewer;
		public SlideController Dialog;
		public Button ButtonCancel;
		public Button ButtonSave;
		public Button ButtonReportIssue;
		public Button ButtonNewVersion;
		public Button ButtonEnterCode;
		public GameObject[] LanguageMarks;
		public GameObject MusicOff;
		public GameObject SoundOff;
		public GameObject[] TimeOfDayMarks;
		public GameObject[] GraphicsQualityMarks;
		public GameObject[] ControlModeMarks;

		/// <summary>
		/// Stays true during the slide-out, because Viewer is turned off only in the hide callback.
		/// </summary>
		public Boolean IsVisible { get { return Viewer.activeSelf; } }

		/// <summary>
		/// Acts as Cancel, so the pending changes are dropped.
		/// </summary>
		public void OnScreenOverlayClick()
		{
			Close(SettingsDialogButton.Cancel);
		}

		public void OnClick(Int32 id)
		{
			Application.SoundManager.Play(Sound.ButtonClick);
			// An id that SettingsDialogButton does not define falls back to Cancel, so an unknown
			// button closes the dialog without saving.
			var button = Enum.IsDefined(typeof(SettingsDialogButton), id) ? (SettingsDialogButton) id : SettingsDialogButton.Cancel;

			switch (button)
			{
				// ReportIssue and NewVersion leave the dialog open, and every other button closes
				// it.
				case SettingsDialogButton.ReportIssue:
					ReportIssue();
					break;
				case SettingsDialogButton.NewVersion:
					UnityEngine.Application.OpenURL(StoreUrl);
					break;
				default:
					Close(button);
					break;
			}
		}

		public void OnLanguageClick(Int32 language)
		{
			// Choose keeps the current language when the id is not a defined Language value.
			_language = Choose(language, _language);
			Changed();
		}

		public void OnMusicClick()
		{
			// Music and sound are plain toggles; Refresh shows the Off mark while the value is
			// false.
			_music = !_music;
			Changed();
		}

		public void OnSoundClick()
		{
			_sound = !_sound;
			Changed();
		}

		public void OnTimeOfDayClick(Int32 timeOfDay)
		{
			_timeOfDay = Choose(timeOfDay, _timeOfDay);
			Changed();
		}

		public void OnGraphicsQualityClick(Int32 graphicsQuality)
		{
			// An undefined id keeps the current quality. For example, 3 is not a GraphicsQuality
			// value (Low 0, Medium 1, Max 2), so nothing changes.
			_graphicsQuality = Choose(graphicsQuality, _graphicsQuality);
			Changed();
		}

		public void OnControlModeClick(Int32 controlMode)
		{
			_controlMode = Choose(controlMode, _controlMode);
			Changed();
		}

		public void Show()
		{
			// Reloading from the settings here is what discards edits left over from an earlier
			// Cancel.
			var settings = GameManager.Settings;

			_language = settings.Language;
			_music = settings.Music;
			_sound = settings.Sound;
			_timeOfDay = settings.TimeOfDay;
			_graphicsQuality = settings.GraphicsQuality;
			_controlMode = settings.ControlMode;

			Viewer.SetActive(true);
			Dialog.Show();

			// The button texts are found once the dialog is active.
			ButtonNewVersion.gameObject.SetActive(Application.NewVersionAvailable);
			// At this point the pending language still equals the saved one, so the buttons show
			// the current language.
			Refresh();

			Application.SoundManager.Play(Sound.DialogSwishIn);
		}

		/// <summary>
		/// Closing from outside the dialog never saves.
		/// </summary>
		public void Close() { Close(SettingsDialogButton.Cancel); }

		private void Start()
		{
			// Hidden from the start, so IsVisible is false until the first Show.
			Viewer.SetActive(false);
		}

		private void Changed()
		{
			Application.SoundManager.Play(Sound.ButtonClick);
			Refresh();
		}

		private void Refresh()
		{
			// The dialog speaks the language chosen on it.
			Localization.Localize(_language, ResourceStrings.Cancel, ButtonCancel);
			Localization.Localize(_language, ResourceStrings.Ok, ButtonSave);

			// The enum value is the index of its mark. For example, GraphicsQuality.Max (2) turns
			// on the third mark and turns off the rest.
			ShowMark(LanguageMarks, (Int32) _language);
			MusicOff.SetActive(!_music);
			SoundOff.SetActive(!_sound);
			ShowMark(TimeOfDayMarks, (Int32) _timeOfDay);
			ShowMark(GraphicsQualityMarks, (Int32) _graphicsQuality);
			ShowMark(ControlModeMarks, (Int32) _controlMode);
		}

		private void Close(SettingsDialogButton button)
		{
			// Saving happens at once, before the slide-out animation, and not in its callback.
			if (button == SettingsDialogButton.Save)
				Save();

			// The code input opens only after the hide animation has finished and Viewer is off.
			Dialog.Hide(() =>
			{
				Viewer.SetActive(false);

				if (button == SettingsDialogButton.EnterCode)
					EnterCode();
			});

			Application.SoundManager.Play(Sound.DialogSwishOut);
		}

		private void Save()
		{
			var settings = GameManager.Settings;

			settings.Language = _language;
			settings.Music = _music;
			settings.Sound = _sound;
			settings.TimeOfDay = _timeOfDay;
			settings.GraphicsQuality = _graphicsQuality;
			settings.ControlMode = _controlMode;
			settings.Save();
		}

		// An e-mail to the support; its User ID (also the one codes are made for) and the analytics issue event name the installation.
		private void ReportIssue()
		{
			var analytics = Application.Analytics;
			var version = analytics.CurrentVersion;
			var userId = analytics.GetUserId();
			// For version 1.14 and user id X, the subject is "Sea Battle 1.14: issue (X)"; the
			// same text goes to analytics and the e-mail.
			var subject = String.Format("Sea Battle {0}: issue ({1})", version, userId);

			analytics.SendIssue(subject);
			EmailServices.Send(subject, EmailServices.GetBodyTemplate(version, userId, true));
		}

		private void EnterCode()
		{
			Application.TextInputDialog.Show(String.Empty, String.Empty, (button, code) =>
			{
				// Cancel or empty text does nothing; otherwise the code is trimmed before
				// CodeHandler handles it.
				if (button == MessageBoxButton.Ok && !String.IsNullOrEmpty(code))
					new CodeHandler(Application, GameManager).Handle(code.Trim());
			});
		}

		private static T Choose<T>(Int32 value, T current)
		{
			// T must be an enum type for Enum.IsDefined. The int is checked against T's defined
			// values, and any other value returns current unchanged.
			return Enum.IsDefined(typeof(T), value) ? (T) Enum.ToObject(typeof(T), value) : current;
		}

		private static void ShowMark(GameObject[] marks, Int32 selected)
		{
			// A selected index outside the array leaves every mark off.
			for (var i = 0; i < marks.Length; i++)
				marks[i].SetActive(i == selected);
		}
	}
}
