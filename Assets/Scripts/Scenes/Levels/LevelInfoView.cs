/*
 * Represents one tile in the level selection grid, with a two-tap flow. The first tap checks the
 * tile: it shows the play icon, highlights the background, calls InitLevel and broadcasts
 * OnLevelClick so that other tiles uncheck. A second tap on the checked tile loads the level.
 * Initialize chooses the initially checked tile and dims the stars that have not been earned.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityFramework.ApplicationServices;
using UnityFramework.Extensions;

namespace Assets.Scripts.Scenes.Levels
{
	public class LevelInfoView : PrefabInstance<GameApplication, GameManager>
	{
		private int _level;
		private Color[] _colors;
		/// <summary>
		/// Backing field for Checked; change it only through the property so the visuals stay in
		/// sync.
		/// </summary>
		private bool _checked;

		// ReSharper disable InconsistentNaming
		public Text Text;
		public Image Background;
		public Image Play;
		public Image[] Stars;
		// ReSharper restore InconsistentNaming

		public LevelInfoView()
		{
		}

		public bool Enabled { get; set;	}

		public void SetLevel(int level)
		{
			_level = level;
			Text.text = _level.ToString();
		}

		/// <summary>
		/// The broadcast from Check also reaches the sender itself, so this sender test stops a
		/// tile from unchecking itself.
		/// </summary>
		public void OnLevelClick(GameObject sender)
		{
			if (sender != gameObject)
			{
				Checked = false;
			}
		}

		public void OnClick()
		{
			if (!Enabled)
			{
				return;
			}

			Application.SoundManager.Play(Sound.ButtonClick);

			// A tap on an unchecked tile only selects it; loading needs a second tap.
			if (Checked == false)
			{
				Checked = true;
			}
			else
			{
				GameManager.InitLevel(_level);
				GameManager.LoadLevel();
			}
		}

		private void OnEnable()
		{
			// Start runs only once per object, so a tile reused from the pool re-initializes here
			// instead.
			if (IsRecycled)
			{
				Initialize();
			}
		}

		private void Awake()
		{
			// Index 0 is the unchecked background colour and index 1 the checked one. They are
			// built in Awake because Initialize can call Check during Start.
			_colors = new [] { "#FFFFFF32".ToColor(), "#FFFFFFAA".ToColor() };
		}

		private void Start()
		{
			Initialize();
		}

		public bool Checked
		{
			get { return _checked; }
			
			set
			{
				// Returning on an unchanged value keeps InitLevel and the broadcast from
				// repeating.
				if (Equals(_checked, value))
				{
					return;
				}

				_checked = value;
				if (_checked)
				{
					Check();
				}
				else
				{
					Uncheck();
				}
			}
		}

		private void Initialize()
		{
			if (GameManager.CurrentLevel != null)
			{
				// While a level is in progress, only its tile is checked.
				if (GameManager.CurrentLevel.Level == _level)
				{
					Checked = true;
				}
			}
			else
			{
				if (GameManager.Progress.Levels.Any())
				{
					var currentLevel = GameManager.Progress.CurrentLevel;
					// With saved progress, the tile after the current level is checked; for
					// example, current level 4 checks tile 5.
					if (currentLevel + 1 == _level)
					{
						Checked = true;
					}
				}
				else
				{
					// With no saved progress, every tile checks itself, and each Check's broadcast
					// unchecks the tiles that checked earlier.
					Checked = true;
				}
			}

			// A level without a record counts as zero stars, so all its stars are dimmed.
			var progress = GameManager.Progress.Levels.FirstOrDefault(l => l.Level == _level) ??
				new LevelProgressInfo { Stars = 0 };
			for (var i = 0; i < Stars.Length; i++)
			{
				// A star is bright when its index is below the earned count; for example, 2 stars
				// brighten indices 0 and 1 and dim index 2.
				Stars[i].color = progress.Stars > i ? new Color(1.0f, 1.0f, 1.0f, 1.0f) : new Color(1.0f, 1.0f, 1.0f, 0.2f);
			}
		}

		private void Check()
		{
			Text.SetActive(false);
			Play.SetActive(true);
			Background.color =_colors[1];
			GameManager.InitLevel(_level);

			var parent = gameObject.GetParent(1);
			if (parent != null)
			{
				parent.BroadcastMessage("OnLevelClick", gameObject, SendMessageOptions.RequireReceiver);
			}
		}

		private void Uncheck()
		{
			Text.SetActive(true);
			Play.SetActive(false);
			Background.color = _colors[0];
		}
	}
}
