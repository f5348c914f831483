using System;
using UnityFramework;

namespace Assets.Scripts.Scenes
{
	// The Continue button of the level completed dialog: after a failed level, watching a rewarded video to the end
	// continues the level (the dialog's callback).
	public class ContinueButton : ApplicationScript<GameApplication, GameManager>
	{
		private Action _videoFinishedCallback;

		public void SetVideoFinishedCallback(Action callback)
		{
			_videoFinishedCallback = callback;
		}

		// Shows the button only when the continue reward is available now.
		public void TryActivate()
		{
			if (Application.AdManager.ContinueRewardAvailable())
			{
				// The reward only counts as suggested when the button is shown; the analytics
				// event mirrors it.
				Application.AdManager.ContinueRewardSuggested();
				Application.Analytics.SendAdManagerContinueRewardSuggested();
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		public void OnClick()
		{
			Application.SoundManager.Play(Sound.ButtonClick);

			// The reward is recorded and the callback runs only from the video callback. The
			// callback is optional.
			Application.AdManager.ShowRewardedVideo(() =>
			{
				Application.AdManager.ContinueRewardObtained();
				Application.Analytics.SendAdManagerContinueRewardUsed();

				if (_videoFinishedCallback != null)
				{
					_videoFinishedCallback();
				}
			});
		}
	}
}
