using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts {
	/// <summary>
	/// Plays music and sounds through AudioSources and follows the Music and Sound settings through
	/// their change events.
	/// </summary>
	public class SoundManager {
		
		private readonly GameApplication _app;
		private readonly GameManager _gameManager;
		private AudioSources _audioSources;
		private readonly List<AudioSource> _continuousSounds;

		private bool _musicEnabled;
		private bool _soundEnabled;

		public SoundManager(AudioSources audioSources, GameApplication application) {
			
			// Get Audio Sources from AudioSources prefab (Music and Sounds)
			_audioSources = audioSources;

			// Assign Singletons
			_app = application;
			// This cast throws if the application's GameManager is not this game's GameManager.
			_gameManager = (GameManager)application.GameManager;

			// Create an array that will store all sounds that are playing on a loop
			_continuousSounds = new List<AudioSource>();

			// Init local settings
			_musicEnabled = _gameManager.Settings.Music;
			_soundEnabled = _gameManager.Settings.Sound;

			// Attach events to change local settings when Game Settings change
			_gameManager.Settings.MusicChanged += OnMusicChanged;
			_gameManager.Settings.SoundChanged += OnSoundChanged;

			// Attach event to Scene Unloaded
			_app.Scenes.SceneUnloaded += OnSceneUnloaded;
		}
		
		/// <summary>
		/// Only the lookup source changes here; _continuousSounds keeps its entries until the next
		/// scene unload.
		/// </summary>
		public void SetAudioSources(AudioSources audioSources) {
			_audioSources = audioSources;
		}

		/// <summary>
		/// Play a music clip
		/// </summary>
		/// <param name="music">The music clip to play</param>
		public void Play(Music music) {
			Play(music, true, 0f);
		}
		
		/// <summary>
		/// Play a music clip
		/// </summary>
		/// <param name="music">The music clip to play</param>
		/// <param name="fade">Fade the clip in instead of starting at full volume</param>
		/// <param name="delay">Delay before playing. Useful if you're starting a clip while the scene fades in</param>
		public void Play(Music music, bool fade, float delay) {
			if (!_musicEnabled)
				return;
				
			var audioSource = _audioSources.Get(music);
			// A track that is already playing is left alone, so calling Play on every scene load
			// does not restart it.
			if (audioSource.isPlaying)
				return;

			// The fade runs as a coroutine on the application object rather than on a scene
			// object.
			_app.StartCoroutine(MusicPlayCoroutine(audioSource, fade, delay));
		}

		/// <summary>
		/// Play a Sound clip
		/// </summary>
		/// <param name="sound">The Sound clip to play</param>
		public void Play(Sound sound) {
			if (!_soundEnabled)
				return;

			var audioSource = _audioSources.Get(sound);
			
			// AudioSource.Play restarts the clip from the start if it is already playing.
			audioSource.Play();
		}

		/// <summary>
		/// Plays a sound from a specified AudioSource
		/// </summary>
		/// <param name="audioSource">The AudioSource to play from</param>
		public void PlaySound(AudioSource audioSource) {
			PlaySound(audioSource, false);
		}
		
		/// <summary>
		/// Plays a sound from a specified AudioSource
		/// </summary>
		/// <param name="audioSource">The AudioSource to play from</param>
		/// <param name="continuous">The sound will continue to play on scene change</param> 
		public void PlaySound(AudioSource audioSource, bool continuous) {
			// A continuous sound is recorded even while sound is off, so OnSoundChanged can start
			// it once sound is turned back on.
			if (_soundEnabled) 
				audioSource.Play();

			// Store reference to continuous sounds because when sound is enabled/disabled via toggle in the options, we still want
			// to continue playing sounds when the player turns sound back on
			if (continuous && !_continuousSounds.Contains(audioSource)) 
				_continuousSounds.Add(audioSource);
		}

		/// <summary>
		/// Stop a music clip
		/// </summary>
		/// <param name="music">The music clip to stop</param>
		public void Stop(Music music) {
			var audioSource = _audioSources.Get(music);
			
			_app.StartCoroutine(MusicStopCoroutine(audioSource));
		}
		
		/// <summary>
		/// Stop a Sound clip
		/// </summary>
		/// <param name="sound">The Sound clip to stop</param>
		public void Stop(Sound sound) {
			var audioSource = _audioSources.Get(sound);

			audioSource.Stop();
		}

		/// <summary>
		/// Stops a sound playing in a specified AudioSource
		/// </summary>
		public void StopSound(AudioSource audioSource) {
			
			audioSource.Stop();
			if (_continuousSounds.Contains(audioSource)) 
				_continuousSounds.Remove(audioSource);
		}
		
		private System.Collections.IEnumerator MusicPlayCoroutine(AudioSource audioSource, bool fade, float delay) {

			// A zero or negative delay starts at once, without waiting a frame.
			if (delay > 0f) {
				yield return new WaitForSeconds(delay);
			}
			
			if (fade) {
				
				var initialVolume = audioSource.volume;
				audioSource.volume = 0f;
				audioSource.Play();

				// Volume rises by 0.01 per frame, so reaching 1.0 takes about 100 frames. The
				// float steps can overshoot, hence the exact reset afterwards.
				while (audioSource.volume < initialVolume) {
					
					audioSource.volume += 0.01f;
					yield return new WaitForEndOfFrame();
				}
				
				audioSource.volume = initialVolume;
			}
			else {
				audioSource.Play();
			}
		}
		
		private System.Collections.IEnumerator MusicStopCoroutine(AudioSource audioSource) {
			
			var initialVolume = audioSource.volume;
			
			// This fades down by 0.01 per frame, then stops and restores the volume so the next
			// Play starts at the original level.
			while(audioSource.volume > 0) {
				
				audioSource.volume -= 0.01f;
				yield return new WaitForEndOfFrame();
			}

			audioSource.Stop();
			audioSource.volume = initialVolume;
		}
		
		/// <summary>
		/// Start or stop playing Music based on the Settings
		/// </summary>
		private void OnMusicChanged() {
			_musicEnabled = _gameManager.Settings.Music;
			
			if (_musicEnabled) {
				var scene = _app.Scenes.GetActiveScene();
				// The Level scene gets level music. Any other scene gets the intro after a 1
				// second delay, without a fade.
				switch (scene) {
					case Scene.Level:
						Play(Music.Level);
						break;
					default:
						Play(Music.Intro, false, 1f);
						break;
				}
			}
			else {
				// Every Music value gets a fade-out, including tracks that are not playing.
				foreach (Music music in Enum.GetValues(typeof(Music))) {
					Stop(music);
				}
			}
		}

		/// <summary>
		/// Start or stop playing sounds based on the Settings
		/// </summary>
		private void OnSoundChanged() {
			_soundEnabled = _gameManager.Settings.Sound;
			
			if (_soundEnabled) {
				// Only continuous sounds are resumed; one-shot sounds are not replayed.
				foreach (var audioSource in _continuousSounds) {
					audioSource.Play();
				}
			}
			else {
				foreach (Sound sound in Enum.GetValues(typeof(Sound))) {
					Stop(sound);
				}
				
				foreach (var audioSource in _continuousSounds) {
					audioSource.Stop();
				}
			}
		}

		/// <summary>
		/// Cleared on every scene unload, so a later sound toggle does not restart sources from a
		/// scene that is gone.
		/// </summary>
		private void OnSceneUnloaded(int scene) {
			_continuousSounds.Clear();
		}
	}
}
